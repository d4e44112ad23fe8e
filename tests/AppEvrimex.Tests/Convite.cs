using System.Threading;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>Receiving an invite on a phone that has never been set up.</summary>
    public class Convite
    {
        static Telefone AteConvite()
        {
            var tel = new Telefone();
            tel.Tocar("Permitir");
            tel.Tocar("Aceitar");
            tel.Tocar("Tenho convite");
            tel.Esperar("Digite o código do convite");
            return tel;
        }

        static string Codigo(int contador) => "050" + (contador % 1000).ToString("000");

        [Fact]
        public void Receber_convite_por_codigo_abre_o_controle_do_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = AteConvite();
            tel.Digitar("campo", Codigo(aquecedor.Contador - 5));
            tel.Tocar("Inserir");
            tel.Esperar("== Controle");
            tel.Esperar(" 41");
        }

        [Fact]
        public void Receber_convite_pelo_endereco_abre_o_controle()
        {
            Telefone.NovoAquecedor();
            using var tel = AteConvite();
            tel.Digitar("campo", "192.168.43.50");
            tel.Tocar("Inserir");
            tel.Esperar("== Controle");
        }

        [Fact]
        public void Convite_vale_por_300_do_contador_mesmo_na_virada()
        {
            // A fresh heater's counter ends in its seconds of life, so it is under 300 here.
            Telefone.NovoAquecedor();
            Thread.Sleep(3000);
            using var tel = AteConvite();
            // Not past the code: forced to expire.
            tel.Digitar("campo", "050299");
            tel.Tocar("Inserir");
            tel.Esperar("Tempo de convite esgotado");
            // Across the wrap: 1000 - 701 = 299, plus the counter's few seconds, is past 300.
            tel.Digitar("campo", "050701");
            tel.Tocar("Inserir");
            tel.Esperar("Tempo de convite esgotado");
            tel.Digitar("campo", "050");
            tel.Tocar("Inserir");
            tel.Esperar("Coloque um convite válido!");
            // Across the wrap within 300: accepted.
            tel.Digitar("campo", "050950");
            tel.Tocar("Inserir");
            tel.Esperar("== Controle");
        }
    }
}
