/*
 * Follows the app from the launcher through four starts: first setup through the home Wi-Fi with
 * the serial, first setup through Wi-Fi Direct with the heater's button, a later start on a saved
 * pairing, and a refused location permission. Tests check the setup commands the heater received
 * and, for the home Wi-Fi setup, the address written to the preferences file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>First start and later starts, from the launcher.</summary>
    public class PrimeiroUso
    {
        [Fact]
        public void Primeiro_uso_por_wifi_pareia_pelo_serial_e_mostra_o_controle()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone();
            tel.AteSenhaDaRede();
            // The home password reaches the heater with REU-E270 sent as MODELO:3.
            tel.Digitar("campo", "senha123");
            tel.Tocar("Conectar");
            tel.Esperar("== Controle");
            tel.Esperar("<imagem E27.png>");
            // Step 8 of the REU-E270 table is 41 °C.
            tel.Esperar(" 41");
            Assert.Contains("SSID:Casa:PASSWORD:senha123:MODELO:3:FIM", aquecedor.Recebidos);
            Assert.Contains("monitor_user", aquecedor.Recebidos);
            Assert.Contains("IP=192.168.43.50", File.ReadAllText(tel.Preferencias));
        }

        [Fact]
        public void Primeiro_uso_por_wifi_direct_pareia_pelo_botao_do_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone();
            tel.AteAutenticacao("Wi-Fi Direct");
            // The button press on the heater completes pairing, and the phone's address then
            // reaches it with the priority command.
            aquecedor.Console("botao");
            tel.Esperar("== Controle");
            tel.Esperar(" 41");
            Assert.Contains("SSID:ESP-EVRIMEX:PASSWORD:12345678:MODELO:3:FIM", aquecedor.Recebidos);
            Assert.Contains("ip:192.168.43.2:pri", aquecedor.Recebidos);
        }

        [Fact]
        public void Uso_seguinte_acerta_o_relogio_do_aquecedor_salvo()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar("== Controle");
            tel.Esperar(" 41");
            // A saved pairing skips setup: the phone connects and sets the heater's clock.
            Assert.Contains(aquecedor.Recebidos, c => c.StartsWith("connect"));
            Assert.Contains(aquecedor.Recebidos, c => c.StartsWith("pre_heat_set_date_time/"));
        }

        [Fact]
        public void Permissao_de_localizacao_negada_encerra_o_aplicativo()
        {
            Telefone.NovoAquecedor();
            using var tel = new Telefone();
            tel.Tocar("Negar");
            tel.Esperar("Permissão não concedida, o aplicativo será encerrado.");
            tel.Esperar("O aplicativo foi encerrado.");
        }
    }
}
