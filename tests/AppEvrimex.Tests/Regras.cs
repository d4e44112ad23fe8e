/*
 * Checks the app's rule classes directly, without a phone: temperature tables, reply conversion,
 * saved model pairs, maintenance, firmware checks, model indexes, the entry mask, bath monitoring,
 * the fault screen and pre-heat parsing. The constructor runs before each test and sets up the
 * culture, a preferences file and Forms. Several tests write static state in ModelosSalvos,
 * ViewModelControle or Preferences and then read it back, so each sets what it reads first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using AppEvrimex.Model;
using AppEvrimex.Pages;
using AppEvrimex.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>The rules the jobs rest on, run in this process on the Android stand-in's platform.</summary>
    public class Regras
    {
        public Regras()
        {
            // Invariant culture makes converted numbers use a dot, as in 21.5.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Each test instance names its own new temporary file in EVRIMEX_PREFS.
            Environment.SetEnvironmentVariable("EVRIMEX_PREFS", Path.GetTempFileName());
            // Forms is set up once per process; later test instances skip it.
            if (!Forms.IsInitialized) Forms.Init(null, null);
        }

        [Fact]
        public void Tabelas_de_temperatura_por_modelo_e_seus_valores_de_fora()
        {
            var t = ModelosAquecedor.Current;
            // Each method maps a step string to a degree string, and the last entries pin what
            // comes back for steps outside the table. For example, step 14 gives 50 on E170/E210
            // and step 15 gives 0.
            Assert.Equal(new[] { "32", "45", "50", "0" }, new[] { t.Temp_E170_E210("0"), t.Temp_E170_E210("13"), t.Temp_E170_E210("14"), t.Temp_E170_E210("15") });
            Assert.Equal(new[] { "32", "34", "48", "50", "1" }, new[] { t.Temp_E270_E330("0"), t.Temp_E270_E330("1"), t.Temp_E270_E330("14"), t.Temp_E270_E330("15"), t.Temp_E270_E330("16") });
            Assert.Equal(new[] { "35", "48", "60", "2", "2" }, new[] { t.Temp_final_1("3"), t.Temp_final_1("16"), t.Temp_final_1("20"), t.Temp_final_1("2"), t.Temp_final_1("15") });
            Assert.Equal(new[] { "32", "3", "48", "50", "3" }, new[] { t.Temp_N_final_0("0"), t.Temp_N_final_0("1"), t.Temp_N_final_0("16"), t.Temp_N_final_0("18"), t.Temp_N_final_0("17") });
        }

        [Fact]
        public void Conversao_da_resposta_reescala_temperaturas_valores_e_ventoinha()
        {
            var campos = "10,0,1,5,100,200,215,300,250,35000,2500,4000,600,250,200,4567".Split(',');
            var r = ConverterResult.Current.Convert(campos);
            // Fields 4 and 5 pass unchanged, and 6 to 8 are divided by 10 (215 gives 21.5). Fields
            // 9 to 14 are divided by 100 (35000 gives 350, 250 gives 2.5), and 15 also by 100 with
            // the fraction dropped (4567 gives 45).
            Assert.Equal(new[] { "100", "200", "21.5", "30", "25", "350", "25", "40", "6", "2.5", "2", "45" }, r[4..16]);
        }

        [Fact]
        public void Modelos_salvos_le_os_pares_e_perde_o_ultimo_sem_virgula_final()
        {
            // Mac_salvo is static, so it is cleared before each parse to keep earlier values out.
            Array.Clear(ModelosSalvos.Mac_salvo);
            // Model and MAC alternate; with a trailing comma, both pairs are read.
            Preferences.Set("MAC", "3,AA:01,5,BB:02,");
            ModelosSalvos.Modelos_Salvos();
            Assert.Equal(new[] { "3", "AA:01", "5", "BB:02" }, new[] { ModelosSalvos.Mac_salvo[0, 0], ModelosSalvos.Mac_salvo[0, 1], ModelosSalvos.Mac_salvo[1, 0], ModelosSalvos.Mac_salvo[1, 1] });

            Array.Clear(ModelosSalvos.Mac_salvo);
            Preferences.Set("MAC", "3,AA:01,5,BB:02");
            ModelosSalvos.Modelos_Salvos();
            Assert.Equal("5", ModelosSalvos.Mac_salvo[1, 0]);
            // Without the final comma, the last MAC is not stored.
            Assert.Null(ModelosSalvos.Mac_salvo[1, 1]);
        }

        [Fact]
        public void Manutencao_por_blocos_de_horas_e_o_ignorar_vale_ate_o_proximo_bloco()
        {
            var m = new Verifica_manutencao();
            // 3100 as the first count is also what the heater's horas 3100 100 uses to raise the
            // maintenance notice on the control page.
            Assert.False(m.Return_verificacao("100", "100"));
            Assert.True(m.Return_verificacao("3100", "100"));
            Assert.False(m.Return_verificacao("4600", "100"));
            Assert.True(m.Return_verificacao("100", "12100"));
            Assert.False(m.Return_verificacao("100", "15100"));
            // Ignoring holds within the blocks; the next combustion block clears it.
            Preferences.Set("IgnoraManutencao", true);
            Assert.False(m.Return_verificacao("100", "12100"));
            Assert.True(m.Return_verificacao("6100", "12100"));
            // Reaching the next block also sets the saved ignore flag back to false.
            Assert.False(Preferences.Get("IgnoraManutencao", true));
        }

        [Fact]
        public void Verificacao_de_firmware_sem_resposta_diferente_e_igual()
        {
            var aquecedor = Telefone.NovoAquecedor();
            var verifica = new Verifica_Atualizacao();
            // With no IP saved yet, the result is 0.
            Assert.Equal(0, verifica.Firmware().Result);
            Preferences.Set("IP", "192.168.43.50");
            // With the heater's address saved and its firmware as expected, the result is 2.
            Assert.Equal(2, verifica.Firmware().Result);
            aquecedor.Console("firmware 2022-03-01");
            // A different firmware gives 1 and saves the heater's date.
            Assert.Equal(1, verifica.Firmware().Result);
            Assert.Equal("2022-03-01", Preferences.Get("Firmware", null));
        }

        [Fact]
        public void Conversao_de_indice_para_modelo()
        {
            Assert.Equal("REU-E170", ConverteModelos.Modelo_lista(9));
            Assert.Equal("REU-E331", ConverteModelos.Modelo_lista(16));
            // Indexes go up to 16; 17 has no model.
            Assert.Null(ConverteModelos.Modelo_lista(17));
            ConverteModelos.IndexEmString(12);
            Assert.Equal("REU-E330", ModelosSalvos.Modelo_atual);
            // Index 0 leaves the current model as it was.
            ConverteModelos.IndexEmString(0);
            Assert.Equal("REU-E330", ModelosSalvos.Modelo_atual);
        }

        [Fact]
        public void Mascara_insere_os_separadores_e_corta_o_excesso()
        {
            var campo = new Entry();
            campo.Behaviors.Add(new Mascara { Mask = "XX:XX" });
            // Four digits get the colon inserted, and a fifth digit is cut.
            campo.Text = "1234";
            Assert.Equal("12:34", campo.Text);
            campo.Text = "12:345";
            Assert.Equal("12:34", campo.Text);
        }

        [Fact]
        public void Monitoramento_de_banho_so_sem_opcao_ativa_e_com_tempos()
        {
            var utils = new Utils();
            // True before min and Seg_decre are set, and with them at 10 and 30. A min of 0, or
            // either Toggled flag set, makes it false.
            Assert.True(utils.Check_bath_monitoring());
            Preferences.Set("min", "10");
            Preferences.Set("Seg_decre", "30");
            Assert.True(utils.Check_bath_monitoring());
            Preferences.Set("min", "0");
            Assert.False(utils.Check_bath_monitoring());
            Preferences.Set("min", "10");
            Preferences.Set("Toggled_Um", true);
            Assert.False(utils.Check_bath_monitoring());
            Preferences.Set("Toggled_Um", false);
            Preferences.Set("Toggled_Todos", true);
            Assert.False(utils.Check_bath_monitoring());
        }

        [Fact]
        public void Tela_de_falha_abre_quando_o_contador_passa_de_dois_e_nunca_pelos_detalhes()
        {
            var aquecedor = Telefone.NovoAquecedor();
            Preferences.Set("IP", "192.168.43.50");
            var inicio = new ContentPage();
            var app = new Application { MainPage = inicio };
            var cliente = ClientESP.Current;
            // A first poll while no fault is present.
            cliente._getESP("bus").Wait();
            aquecedor.Console("falha 11");
            // The kept line of the fault sets the count's start.
            cliente._getESP("detalhes_erro/0").Wait();
            Thread.Sleep(3200);
            aquecedor.Console("falha 12");
            cliente._getESP("detalhes_erro/0").Wait();
            Thread.Sleep(500);
            // Detail requests never switch the page, even with a new fault pending.
            Assert.Same(inicio, app.MainPage);
            var resposta = cliente._getESP("bus").Result;
            // Field 18 of the bus reply carries the fault code.
            Assert.Equal("12", resposta[18]);
            // A later poll, not the detail calls, opens Solucao inside a NavigationPage.
            ControleTestes.Aguarda(() => app.MainPage is NavigationPage nav && nav.CurrentPage is Solucao);
            aquecedor.Console("falha 0");
            // The fault is cleared on the heater and read once more.
            cliente._getESP("bus").Wait();
        }

        [Fact]
        public void Pre_aquecimento_le_os_eventos_salvos_e_limita_a_temperatura()
        {
            ViewModelControle.Temp_aquecedor_ = 45;
            ViewModelControle.Eventos_pre_heat = "600/50/50/6,3,2,t1;7,0,2,t2,1;22,0,9,t1;23,3,9,t2,0;";
            var pagina = new PreHeat();
            // Each event is a t1 part and a t2 part ending in the switch flag, so four parts make
            // two events. The repeat code 2 becomes Repeticao 1 and 9 becomes 8, and 23,3 becomes
            // 23:30.
            Assert.Equal(2, PreHeat.ListaEventos.Count);
            var primeiro = PreHeat.ListaEventos[0];
            Assert.Equal((new TimeSpan(6, 30, 0), new TimeSpan(7, 0, 0), 1, true), (primeiro.H1_inicio, primeiro.H1_fim, primeiro.Repeticao, primeiro.switch_));
            var segundo = PreHeat.ListaEventos[1];
            Assert.Equal((new TimeSpan(22, 0, 0), new TimeSpan(23, 30, 0), 8, false), (segundo.H1_inicio, segundo.H1_fim, segundo.Repeticao, segundo.switch_));
            // 60 °C is above the heater's 45, so the switch-off temperature drops to 44, keeping the 5 of hysteresis.
            Assert.Equal("44", pagina.FindByName<Label>("Temperatura_Desliga").Text);
            // Switch-on stays 5 under switch-off: 44 - 5 = 39.
            Assert.Equal("39", pagina.FindByName<Label>("Temperatura_Liga").Text);
        }
    }
}
