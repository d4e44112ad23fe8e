/*
 * Drives the app through Telefone against a heater built fresh in each test, covering what happens
 * around a session: the bath-time notice, going to the background and back, a saved address that
 * no longer answers, and the error paths of setup. Each test builds the heater with
 * Telefone.NovoAquecedor and usually opens a Telefone on a paired preferences file. It drives the
 * phone by touches and screen waits, then asserts on the commands the heater received or on the
 * preferences file afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>The bath-time notice, going to the background and back, and the error paths.</summary>
    public class Ciclo
    {
        [Fact]
        public void Aviso_de_tempo_de_banho_ativa_o_proximo_banho()
        {
            var aquecedor = Telefone.NovoAquecedor();
            // The heater starts with bath times whose fourth field is False. The test ends by
            // finding the same command with that field True, so accepting the notice is what flips
            // it.
            aquecedor.Comando("tempo_banho/10/False/False/30/0/0");
            var prefs = Telefone.Pareado();
            // Seg_decre is one of the two times bath monitoring checks, as the rules test shows;
            // it is appended so the notice has a time to offer.
            File.AppendAllText(prefs, "Seg_decre=30\n");
            using var tel = new Telefone(prefs);
            tel.Esperar(" 41");
            // A flow of 6 puts water through the heater, the event after which the notice appears.
            aquecedor.Console("agua 6");
            tel.Esperar("Monitoramento de banho disponível!");
            tel.Tocar("caixa");
            tel.Tocar("OK");
            // UmBanho changes on the heater, not on the screen, so it is polled through Aguarda,
            // which gives up after about 20 s.
            ControleTestes.Aguarda(() => aquecedor.UmBanho);
            Assert.Contains("tempo_banho/10/False/True/30/0/0", aquecedor.Recebidos);
        }

        [Fact]
        public void Segundo_plano_solta_a_prioridade_e_a_volta_revalida_o_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            tel.Tocar("imagem LOCK3.png");
            tel.Esperar("LOCK2.png");
            // At a person's pace: the heater's answer (priority held, ramp to 40 °C) shows first.
            tel.Esperar(" 40");
            // The phone goes to the background, and the heater's priority is then released, read
            // back as the string "null".
            tel.Ok(tel.Comando("fundo"));
            ControleTestes.Aguarda(() => aquecedor.Prioridade == "null");
            // Counts the clock-setting commands so far, so the wait below passes only on a new one
            // sent after the return.
            int acertos = aquecedor.Recebidos.Count(c => c.StartsWith("pre_heat_set_date_time/"));
            tel.Ok(tel.Comando("abrir"));
            ControleTestes.Aguarda(() => aquecedor.Recebidos.Count(c => c.StartsWith("pre_heat_set_date_time/")) > acertos);
        }

        [Fact]
        public void Uso_seguinte_com_endereco_mudado_varre_a_rede_e_acha_o_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            var prefs = Telefone.Pareado();
            // The saved address is moved off the heater's, so the start must scan. The heater is
            // found at .50, and that address is written back to the file.
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("IP=192.168.43.50", "IP=192.168.43.99"));
            using var tel = new Telefone(prefs);
            tel.Tocar("Permitir");
            tel.Esperar("Procurando...");
            tel.Esperar("== Controle");
            tel.Esperar(" 41");
            Assert.Contains("IP=192.168.43.50", File.ReadAllText(prefs));
            // Closed by hand so the first phone is done before a second one starts on the same
            // preferences file.
            tel.Dispose();

            // With no home network saved, the scan still looks for the saved heater.
            File.WriteAllLines(prefs, File.ReadAllLines(prefs).Where(l => !l.StartsWith("SSID=")).Select(l => l.StartsWith("IP=") ? "IP=192.168.43.99" : l));
            using var outro = new Telefone(prefs);
            outro.Tocar("Permitir");
            outro.Esperar("Procurando...");
            outro.Esperar("== Controle");
            Assert.Contains("IP=192.168.43.50", File.ReadAllText(prefs));
        }

        [Fact]
        public void Celular_sem_endereco_na_rede_avisa_e_encerra()
        {
            Telefone.NovoAquecedor();
            var prefs = Telefone.Pareado();
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("IP=192.168.43.50", "IP=192.168.43.99"));
            // semEndereco starts the phone with no address of its own, together with the wrong
            // saved address, which ends in the fatal error message.
            using var tel = new Telefone(prefs, semEndereco: true);
            tel.Tocar("Permitir");
            tel.Esperar("Ocorreu um erro. O Aplicativo será encerrado.");
            tel.Tocar("OK");
            tel.Esperar("O aplicativo foi encerrado.");
        }

        [Fact]
        public void Aquecedor_que_nao_responde_leva_ao_aviso_de_senha()
        {
            // Stopped at once, so the heater never answers the scan.
            Telefone.NovoAquecedor().Stop();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Tocar("Permitir");
            tel.Esperar("Procurando...");
            tel.Esperar("Ocorreu um erro. Verifique a senha e tente novamente!");
        }

        [Fact]
        public void Senha_errada_da_rede_de_casa_pede_conexao_manual()
        {
            Telefone.NovoAquecedor();
            using var tel = new Telefone();
            // Takes a fresh phone through setup up to the home network password field.
            tel.AteSenhaDaRede();
            tel.Digitar("campo", "errada");
            tel.Tocar("Conectar");
            tel.Esperar("Conexão Manual!");
            tel.Tocar("Cancelar");
            tel.Esperar("Reinicie o aplicativo!");
        }

        [Fact]
        public void Campos_vazios_e_serial_errado_sao_avisados()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone();
            tel.Tocar("Permitir");
            tel.Tocar("Aceitar");
            tel.Tocar("Feito");
            // Feito with no model picked is refused; the same touch passes once REU-E270 is
            // chosen.
            tel.Esperar("Selecione um modelo!");
            tel.Tocar("REU-E270");
            tel.Tocar("Feito");
            tel.Tocar("Feito");
            tel.Tocar("Via Roteador");
            // Autenticar with an empty serial asks for one, and 999 then fails to match the
            // heater's.
            tel.Tocar("Autenticar");
            tel.Esperar("Digite o número Serial do aquecedor");
            tel.Digitar("Número serial", "999");
            tel.Tocar("Autenticar");
            tel.Esperar("Os números não coincidem");
            // Leaving the page before pairing ends its poll of the heater.
            tel.Ok(tel.Comando("voltar"));
            tel.Esperar("== AP");
            // Lets any poll already under way finish before taking the count.
            Thread.Sleep(2500);
            // ToArray copies the received list before counting. The count taken 5 s later must be
            // equal, so no "bus" poll ran after leaving the page.
            int buscas = aquecedor.Recebidos.ToArray().Count(c => c == "bus");
            Thread.Sleep(5000);
            Assert.Equal(buscas, aquecedor.Recebidos.ToArray().Count(c => c == "bus"));
        }
    }
}
