namespace AppEvrimex.Model
{
    /// <summary>
    /// Menu list entry, identified by a MenuItem value.
    /// </summary>
    public class ItemMenu
    {
        //Dados para preencher dentro da lista de itens
        public MenuItem Id { get; set; }
    }
}
