/*
 * Checks the control page of a paired phone against a heater built per test: stepping the
 * temperature, power, taking priority and being refused it, the flame, the firmware and
 * maintenance notices, a different network, lost connection and the fault screen. It also holds
 * Aguarda, the polling wait the other test classes call for conditions that change on the heater
 * rather than on the screen.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>The control page of a paired phone, against the heater stand-in.</summary>
    public class ControleTestes
    {
        [Fact]
        public void Controle_sobe_desce_liga_e_prioridade_leva_a_temperatura_favorita()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            tel.Tocar("imagem UP.png");
            tel.Esperar(" 42");
            // Step 8 is 41 °C on this model, so one step up is step 9 and 42.
            Assert.Equal(9, aquecedor.Passo);
            tel.Tocar("imagem DOWN.png");
            tel.Esperar(" 41");
            Assert.Equal(8, aquecedor.Passo);

            tel.Tocar("imagem POWER.png");
            // Power state changes only on the heater, so it is polled rather than awaited on
            // screen.
            Aguarda(() => !aquecedor.Ligado);
            tel.Tocar("imagem POWER.png");
            Aguarda(() => aquecedor.Ligado);
            // At a person's pace: the heater's reply is on the screen before the next touch.
            tel.Esperar(" 41");

            // Taking priority ramps the temperature to the favourite, 40 °C by default.
            tel.Tocar("imagem LOCK3.png");
            tel.Esperar("LOCK2.png");
            tel.Esperar(" 40");
            // The priority holder is the phone's own address, the same one the Wi-Fi Direct
            // pairing sends in ip:...:pri. Step 7 is the 40 °C favourite, one below the starting
            // 8.
            Assert.Equal("192.168.43.2", aquecedor.Prioridade);
            Assert.Equal(7, aquecedor.Passo);
        }

        [Fact]
        public void Controle_recusa_mudar_a_temperatura_com_prioridade_de_outro_celular()
        {
            var aquecedor = Telefone.NovoAquecedor();
            // Priority belongs to another address before the phone starts, so the page opens
            // locked and the UP touch is refused, leaving the step at 8.
            aquecedor.Prioridade = "192.168.43.9";
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar("Lock.png");
            tel.Tocar("imagem UP.png");
            tel.Esperar("Prioridade acionada por outro dispositivo.");
            Assert.Equal(8, aquecedor.Passo);
        }

        [Fact]
        public void Controle_mostra_chama_e_avisos_de_firmware_e_manutencao()
        {
            var aquecedor = Telefone.NovoAquecedor();
            // A firmware date other than the one expected, and hour counts of 3100 and 100, raise
            // the two notices; the maintenance one shows after the firmware one is cancelled.
            aquecedor.Firmware = "2022-03-01";
            aquecedor.Console("horas 3100 100");
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            aquecedor.Console("agua 6");
            tel.Esperar("EM USO");
            tel.Esperar("Atualização de firmware necessária!");
            tel.Tocar("Cancelar");
            tel.Esperar("Manutenção necessária!");
            tel.Tocar("OK");
        }

        [Fact]
        public void Controle_avisa_rede_diferente_e_falta_de_conexao()
        {
            Telefone.NovoAquecedor();
            // The phone's Wi-Fi is the heater's own network name, not the home one, so the page
            // warns of the mismatch.
            using (var tel = new Telefone(Telefone.Pareado(), wifi: "ESP-Evrimex"))
            {
                tel.Esperar(" 41");
                tel.Esperar("O dispositivo está em uma rede WiFi diferente do Aquecedor.");
            }
            using (var tel = new Telefone(Telefone.Pareado()))
            {
                tel.Esperar(" 41");
                // desconectar cuts the phone's connection while the page is polling.
                tel.Ok(tel.Comando("desconectar"));
                tel.Esperar("Sem Conexão!");
            }
        }

        [Fact]
        public void Falha_no_aquecedor_abre_a_tela_de_solucao()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            aquecedor.Console("falha 11");
            tel.Esperar("Falta de gás");
            // Cleared before OK, so the control page shown next has no fault to react to.
            aquecedor.Console("falha 0");
            tel.Tocar("OK");
            tel.Esperar("== Controle");
        }

        /// <summary>
        /// Polls condicao every 200 ms up to 100 times, about 20 s, and then asserts it once more.
        /// A condition that turns true on the last try still passes, and one that never does fails
        /// the test.
        /// </summary>
        internal static void Aguarda(System.Func<bool> condicao)
        {
            for (int i = 0; i < 100 && !condicao(); i++) Thread.Sleep(200);
            Assert.True(condicao());
        }
    }
}
