/*
 * Covers pre-heat from the control page: building a schedule, saving it to the heater and reading
 * it back, a schedule request the heater never answers, and the single cycle switched on and off.
 * After each save or touch, the test reads the heater's Agenda or Recebidos.
 */
using System.Threading;
using Xunit;

namespace AppEvrimex.Tests
{
    /// <summary>Pre-heat from the control page: the schedule and the single cycle.</summary>
    public class PreAquecimento
    {
        [Fact]
        public void Agendamento_e_salvo_no_aquecedor_e_volta_ao_reabrir()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            tel.Tocar("preheat_agendamento.png");
            tel.Esperar("Eventos Programados");
            tel.Tocar("[+]");
            tel.Esperar("cartão 1/1");
            // One event from 06:30 to 07:00 on list entry 1, shown as Monday on reopening, and
            // switched on.
            tel.Ok(tel.Comando("hora hora#1 06:30"));
            tel.Ok(tel.Comando("hora hora#2 07:00"));
            tel.Ok(tel.Comando("escolher lista 1"));
            tel.Tocar("chave");
            tel.Ok(tel.Comando("deslizar deslizante#2 38"));
            // Switch-off at 38 and switch-on at 33. The save begins 380, the switch-off in tenths,
            // and writes 06:30 as 6,3 and 07:00 as 7,0.
            tel.Ok(tel.Comando("deslizar deslizante#1 33"));
            // Longer on the page than its opening wait (5 s) and a poll tick (2 s).
            Thread.Sleep(8000);
            tel.Tocar("Salvar");
            tel.Esperar("Eventos salvos com sucesso!");
            Assert.Equal("380/50/50/6,3,1,t1;7,0,1,t2,1;", aquecedor.Agenda);

            tel.Esperar("== Controle");
            // The control page follows the heater again.
            aquecedor.Console("agua 6");
            tel.Esperar("EM USO");
            tel.Tocar("preheat_agendamento.png");
            tel.Esperar("Eventos Programados");
            tel.Esperar("hora: 06:30");
            tel.Esperar("hora: 07:00");
            tel.Esperar("lista: Segunda-feira");
            tel.Esperar("(ligado) chave");

            // Saved again as loaded, with switch-on moved up to switch-off: switch-off goes one above.
            tel.Ok(tel.Comando("deslizar deslizante#1 38"));
            tel.Tocar("Salvar");
            // Waits for the second save to change the stored text before comparing it.
            ControleTestes.Aguarda(() => aquecedor.Agenda != "380/50/50/6,3,1,t1;7,0,1,t2,1;");
            // 38 on both sliders gives a switch-off of 39, stored as 390.
            Assert.Equal("390/10/10/6,3,1,t1;7,0,1,t2,1;", aquecedor.Agenda);
        }

        [Fact]
        public void Agendamento_sem_resposta_avisa_e_o_controle_volta_a_seguir_o_aquecedor()
        {
            Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            // The static Telefone.Aquecedor is stopped, so the schedule request fails. A new
            // heater is then built for the page to follow.
            Telefone.Aquecedor.Stop();
            tel.Tocar("preheat_agendamento.png");
            tel.Esperar("Falha ao buscar informações!");
            var aquecedor = Telefone.NovoAquecedor();
            aquecedor.Console("agua 6");
            tel.Esperar("EM USO");
        }

        [Fact]
        public void Ciclo_unico_liga_no_aquecedor_e_desliga_no_segundo_toque()
        {
            var aquecedor = Telefone.NovoAquecedor();
            using var tel = new Telefone(Telefone.Pareado());
            tel.Esperar(" 41");
            tel.Tocar("ciclo_unico.png");
            // Five degrees under the heater's 41 °C, in tenths.
            tel.Esperar("(girando)");
            Assert.Contains("pre_heat_ciclo_unico/360/50/50", aquecedor.Recebidos);
            tel.Tocar("ciclo_unico.png");
            tel.Esperar("Ciclo único desativado");
            // The off command carries nothing after its slash.
            Assert.Contains("pre_heat_off_ciclo_unico/", aquecedor.Recebidos);
        }
    }
}
