/*
 * Holds an error code and its description as two text properties.
 */
namespace AppEvrimex.Model
{
    class ErrorModel
    {
        public string CodigoErro { get; set; }
        public string DescricaoErro { get; set; }
    }
}
