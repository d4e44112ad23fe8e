/*
 * Exercises the flyout menu entries of a paired phone against a heater built per test: debug
 * readings and export, the self test, the use and fault histories, saved products, model and Wi-Fi
 * changes, invites, tutorial, profile, firmware, terms, contact and exit. Each test opens the
 * phone through Pareado, picks an entry through Menu, and then checks screen text and the commands
 * the heater received. Several set heater state through Console or its properties first, so the
 * page finds it when opened.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>The jobs reached from the flyout menu of a paired phone.</summary>
    public class Menu
    {
        /// <summary>
        /// Opens a phone on a paired preferences file and waits for the heater's 41 °C. Each menu
        /// test therefore starts from a control page already in contact with the heater.
        /// </summary>
        static Telefone Pareado()
        {
            var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            return tel;
        }

        [Fact]
        public void Depuracao_mostra_as_leituras_e_exporta()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            aquecedor.Console("agua 6");
            tel.Menu("Modo de depuração");
            tel.Esperar("Fluxo real (l/m)");
            // The flow of 6 set on the heater shows up as the real flow reading.
            tel.Esperar("= 6");
            tel.Tocar("Exportar");
            tel.Esperar("Android: compartilhar");
            tel.Esperar("Depuracao.txt");
            tel.Esperar("Depuração do modelo REU-E270");
        }

        [Fact]
        public void Auto_teste_conclui_com_vazao_suficiente()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Modo de depuração");
            // 540 is the maximum power reading that the self test must later report too.
            tel.Esperar("= 540");
            tel.Tocar("Auto Teste");
            tel.Tocar("Iniciar");
            tel.Esperar("O aparelho deve estar com a tampa fechada");
            tel.Tocar("Iniciar");
            aquecedor.Console("agua 6");
            tel.Esperar("Abra o fluxo de água no máximo.");
            tel.Esperar("Teste Concluído.");
            tel.Esperar("<imagem OK.png>");
            // The same maximum power as on the diagnostics page.
            tel.Esperar("Pot. Max.: 540 kcal/min");
            // exaust is sent to the heater during the self test.
            Assert.Contains("exaust", aquecedor.Recebidos);
        }

        [Fact]
        public void Historico_de_uso_lista_os_banhos_do_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            // The bath runs on the heater before the phone opens, so the history page reads a
            // finished one.
            aquecedor.Console("agua 12");
            Thread.Sleep(5000);
            aquecedor.Console("agua 0");
            using var tel = Pareado();
            tel.Menu("Histórico de uso");
            tel.Esperar("Temperatura: 40 °C");
            // 12 l/min for 5 s.
            tel.Esperar("Volume: 1 l");
        }

        [Fact]
        public void Historico_de_falhas_leva_a_solucao_e_aos_detalhes()
        {
            var aquecedor = Telefone.NovoAquecedor();
            aquecedor.Console("agua 6");
            // A gas fault during flow, then cleared, leaves a fault history entry holding the
            // readings of that moment.
            aquecedor.Console("falha 11");
            aquecedor.Console("falha 0");
            aquecedor.Console("agua 0");
            using var tel = Pareado();
            tel.Menu("Histórico de falhas");
            tel.Tocar("Código 11");
            tel.Esperar("Falta de gás");
            tel.Tocar("Detalhes");
            tel.Esperar("Leituras no momento da falha:");
            tel.Esperar("Fluxo real (l/m)                    = 6");
            // The details page asks the heater for entry 0.
            Assert.Contains("detalhes_erro/0", aquecedor.Recebidos);
        }

        [Fact]
        public void Meus_produtos_troca_para_o_salvo_e_adiciona_outro()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Meus produtos");
            tel.Esperar("(atual)");
            // Touching the saved product reconnects to it, shown by the scan and the connected
            // command.
            tel.Tocar("REU-E270");
            tel.Esperar("Procurando...");
            tel.Esperar("== Controle");
            Assert.Contains("connected", aquecedor.Recebidos);

            tel.Menu("Meus produtos");
            tel.Tocar("Adicionar produto");
            // At a person's pace: the control page's last poll, which restores the heater's
            // model, has ended before the new model is picked.
            Thread.Sleep(3000);
            tel.Tocar("REU-E330");
            tel.Tocar("Feito");
            tel.Esperar("Desconecte");
            tel.Tocar("Feito");
            tel.Tocar("Via Roteador");
            // The serial is taken from the heater itself, so authentication passes.
            tel.Digitar("Número serial", aquecedor.Serial);
            tel.Tocar("Autenticar");
            // The saved home network is used again, with no password asked.
            tel.Esperar("Conectado em: Casa");
            tel.Esperar("== Controle");
            // REU-E330 goes to the heater as MODELO:4, where the unchanged REU-E270 in the Wi-Fi
            // change below goes as MODELO:3.
            Assert.Contains("SSID:Casa:PASSWORD:senha123:MODELO:4:FIM", aquecedor.Recebidos);
        }

        [Fact]
        public void Alterar_modelo_volta_ao_controle()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Alterar Modelo");
            tel.Tocar("Sim");
            tel.Esperar("ETAPA 1/1");
            // A heater whose firmware is due keeps the model from being changed.
            aquecedor.Firmware = "2022-03-01";
            tel.Tocar("REU-E270");
            tel.Esperar("Atualize o firmware!");
            aquecedor.Firmware = "2021-06-09";
            tel.Tocar("OK");
            tel.Tocar("Feito");
            // The refused REU-E270 pick left no model chosen, so Feito first asks for one.
            tel.Esperar("Selecione um modelo!");
            tel.Tocar("REU-E330");
            tel.Tocar("Feito");
            tel.Esperar("== Controle");
        }

        [Fact]
        public void Alterar_wifi_reconfigura_o_aquecedor_e_o_encontra_de_novo()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Alterar WiFi");
            tel.Tocar("Sim");
            tel.Esperar("Conecte-se na rede Wi-Fi desejada");
            tel.Tocar("Feito");
            tel.Esperar("ETAPA 2/3");
            tel.Tocar("Via Roteador");
            tel.Esperar("ETAPA 3/3");
            tel.Digitar("campo", "senha123");
            tel.Tocar("Conectar");
            tel.Esperar("== Controle");
            // Both ap and the new network with MODELO:3 reach the heater before the control page
            // is back.
            Assert.Contains("ap", aquecedor.Recebidos);
            Assert.Contains("SSID:Casa:PASSWORD:senha123:MODELO:3:FIM", aquecedor.Recebidos);
        }

        [Fact]
        public void Gerar_convite_mostra_o_endereco_e_o_contador()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Gerar Convite");
            tel.Esperar("050");
            // The invite's last three digits are the counter modulo 1000, as in the invite tests,
            // so the heater's counter may now be up to 30 ahead. For a counter of 12345 and a code
            // of 050340, the difference is 5.
            var codigo = Regex.Matches(tel.Tela(), @"\b050(\d{3})\b").Last().Groups[1].Value;
            Assert.InRange(aquecedor.Contador % 1000 - int.Parse(codigo), 0, 30);
        }

        [Fact]
        public void Tutorial_abre_no_navegador()
        {
            Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Tutorial");
            tel.Esperar("Android: navegador");
            tel.Esperar("Instalando_e_Conhecendo_o_Aplicativo.pdf");
        }

        [Fact]
        public void Perfil_salva_tempo_de_banho_e_precos_no_aquecedor()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Perfil");
            tel.Esperar("campo: 0");
            // The bath times and the two prices reach the heater as the first, fourth, fifth and
            // sixth numbers of tempo_banho.
            tel.Digitar("campo#1", "10");
            tel.Digitar("campo#2", "30");
            // Prices as the "X,XX" mask shows them, on a phone in pt-BR; 4,99 is 499 cents, not 498.
            tel.Digitar("campo#3", "4,99");
            tel.Digitar("campo#4", "3,50");
            tel.Tocar("Salvar");
            tel.Esperar("Valores Salvos!");
            Assert.Contains("tempo_banho/10/False/False/30/499/350", aquecedor.Recebidos);
            // PrecoGas holds the heater's copy of the second price.
            Assert.Equal(350, aquecedor.PrecoGas);
        }

        [Fact]
        public void Atualizacao_de_firmware_compara_as_datas()
        {
            var aquecedor = Telefone.NovoAquecedor();
            aquecedor.Firmware = "2022-03-01";
            using var tel = Pareado();
            tel.Menu("Atualização de firmware");
            tel.Esperar("é diferente do esperado");
            // The heater's own date is shown next to the warning.
            tel.Esperar("Firmware do aquecedor: 2022-03-01");
        }

        [Fact]
        public void Termos_pelo_menu_e_volta_ao_controle()
        {
            Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Termos e condições");
            tel.Esperar("Ao usar este aplicativo");
            tel.Tocar("Voltar");
            tel.Esperar("== Controle");
            // The new control page still offers pre-heat, as the heater said at the start.
            tel.Esperar("Pré-Aquecimento");
        }

        [Fact]
        public void Fale_com_a_evrimex_mostra_a_versao_e_abre_o_site()
        {
            Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Fale com a Evrimex");
            tel.Esperar("Versão do aplicativo: 1.0.0");
            tel.Tocar("Visitar o site");
            tel.Esperar("https://www.manufacturer.example");
        }

        [Fact]
        public void Historicos_e_convite_avisam_quando_o_aquecedor_nao_responde()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = Pareado();
            // Stopped after the phone reached control, so each page's request fails and shows the
            // notice. The Controle image leads back before the next entry is opened.
            aquecedor.Stop();
            foreach (var item in new[] { "Histórico de uso", "Histórico de falhas", "Gerar Convite" })
            {
                tel.Menu(item);
                tel.Esperar("O aquecedor não respondeu.");
                tel.Tocar("imagem Controle.jpg");
                tel.Esperar("== Controle");
            }
        }

        [Fact]
        public void Sair_encerra_o_aplicativo()
        {
            Telefone.NovoAquecedor();
            using var tel = Pareado();
            tel.Menu("Sair");
            tel.Esperar("O aplicativo foi encerrado.");
        }
    }
}
