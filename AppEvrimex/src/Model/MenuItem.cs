/*
 * Numbers the app's menu entries from 0 to 12. ItemMenu.Id holds one of these values to identify a
 * list item.
 */
namespace AppEvrimex.Model
{
    public enum MenuItem
    {
        Controle = 0,
        Depuracao = 1,
        Auto = 2,
        Uso = 3,
        Falha = 4,
        Produtos = 5,
        Convite = 6,
        Evrimex = 7,
        Tutorial = 8,
        Termos = 9,
        FirmwareUpdate = 10,
        Perfil = 11,
        PreHeat = 12
    }
}
