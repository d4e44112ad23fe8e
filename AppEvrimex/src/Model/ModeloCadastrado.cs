/*
 * Holds one registered model's name, a visibility flag and its index stored as text.
 */
namespace AppEvrimex.Model
{
    public class ModeloCadastrado
    {
        public string Modelo { get; set; }
        public bool IsVisible { get; set; }
        public string Index_modelo { get; set; }
    }
}
