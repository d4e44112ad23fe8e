// Stand-in for the gas water heater and its Wi-Fi module: keeps the heater's state and answers
// the app's HTTP commands from it ("GET /<command>"), with a console for what a person does at
// the heater itself (water flow, a fault, the pairing button, counters, firmware, model).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace HeaterStandIn
{
    public class Heater
    {
        readonly object sync = new object();
        readonly HttpListener listener = new HttpListener();
        readonly DateTime started = DateTime.UtcNow;
        Timer tick;

        public bool Ligado = true;
        public int Falha;
        public bool Chama;
        public int Ignicoes;
        public int HorasCombustao = 100, HorasStandby = 2000;
        public double Vazao;                     // l/min at the tap
        public double VazaoAcionamento = 2.5, VazaoDesligamento = 2.0;
        public string Prioridade = "null";
        public int Passo = 8;
        public string Serial = "123456";
        public string Mac = "A4:CF:12:9B:3E:01";
        public string Firmware = "2021-06-09";
        public int Modelo = 3;
        public bool MonitorUser, Pareado;
        public string Modo = "ap";               // "ap": its own network; "lan": joined the home network
        public string RedeCasa;
        public int BanhoMin, BanhoSeg, PrecoAgua, PrecoGas;
        public bool TodosBanhos, UmBanho;
        public bool PreAquecimentoDisponivel = true;
        public int SinalWifi = -55;              // dBm
        public string Agenda = "0/0/0/0,0,9,t1;0,0,9,t2,0;";
        DateTime cicloUnicoAte;
        TimeSpan relogio = TimeSpan.Zero;        // heater clock minus UTC, set by pre_heat_set_date_time
        int diaSemana = 1;
        DateTime relogioAcertado = DateTime.UtcNow;
        DateTime? autoTesteInicio;
        double autoTesteVazaoMax;
        DateTime chamaDesde, medidoEm;
        double litrosBanho, kcalBanho;
        public readonly List<string> Falhas = new List<string>();   // status line kept per fault, newest first
        public readonly List<string> Usos = new List<string>();     // one record per bath, newest first
        public readonly List<string> Recebidos = new List<string>(); // commands received, oldest first

        public int Contador => 1000 + (int)(DateTime.UtcNow - started).TotalSeconds;

        /// <summary>The steps the model's temperature table holds, as the app's ModelosAquecedor reads them.</summary>
        public IList<int> Passos
        {
            get
            {
                switch (Modelo)
                {
                    case 1: case 2: return Enumerable.Range(0, 15).ToList();
                    case 3: case 4: return Enumerable.Range(0, 16).ToList();
                    case 9: case 10: case 11: case 12: return new[] { 0 }.Concat(Enumerable.Range(2, 13)).Concat(new[] { 16, 18 }).ToList();
                    default: return Enumerable.Range(3, 12).Concat(new[] { 16, 18, 19, 20 }).ToList();
                }
            }
        }

        double Entrada => 25.0;
        double PotenciaMaxima => Modelo % 8 == 3 || Modelo % 8 == 4 ? 540 : 350;   // kcal/min
        double Saida => Chama ? 32 + Passo : Entrada;

        public void Start(params string[] addresses)
        {
            foreach (var a in addresses) listener.Prefixes.Add("http://" + a + "/");
            listener.Start();
            tick = new Timer(_ => { lock (sync) Atualiza(); }, null, 1000, 1000);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            tick?.Dispose();
            try { listener.Stop(); } catch { }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                string resposta;
                try { resposta = Comando(context.Request.RawUrl.TrimStart('/')); }
                catch (Exception e) { resposta = "ERRO " + e.Message; }
                var bytes = Encoding.UTF8.GetBytes(resposta);
                try
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch { }
            }
        }

        /// <summary>Lights the flame when the heater is on, free of faults and the flow reaches the
        /// ignition flow; puts it out below the flow to stay lit. Each bath leaves a usage record.</summary>
        void Atualiza()
        {
            // A bath's water, and the energy it took up, add up over the seconds the flame is lit.
            var agora = DateTime.UtcNow;
            if (Chama)
            {
                double litros = Vazao * (agora - medidoEm).TotalMinutes;
                litrosBanho += litros;
                kcalBanho += litros * (Saida - Entrada);
            }
            medidoEm = agora;
            bool podeAcender = Ligado && Falha == 0;
            if (!Chama && podeAcender && Vazao >= VazaoAcionamento)
            {
                Chama = true;
                Ignicoes++;
                chamaDesde = agora;
                litrosBanho = kcalBanho = 0;
            }
            else if (Chama && (!podeAcender || Vazao < VazaoDesligamento))
            {
                var minutos = (agora - chamaDesde).TotalMinutes;
                Usos.Insert(0, string.Format(CultureInfo.InvariantCulture, "{0:dd/MM HH:mm} ({1:0} s),{2},{3:0},{4:0.00}",
                    Agora() - TimeSpan.FromMinutes(minutos), minutos * 60, (int)Saida, Math.Round(litrosBanho, 1), kcalBanho));
                Chama = false;
            }
            if (autoTesteInicio != null) autoTesteVazaoMax = Math.Max(autoTesteVazaoMax, Vazao);
        }

        DateTime Agora() => DateTime.UtcNow + relogio;

        int EstadoPreAquecimento()
        {
            if (DateTime.UtcNow < cicloUnicoAte) return 1;
            var agora = Agora();
            var eventos = Agenda.Substring(Agenda.IndexOf('/', Agenda.IndexOf('/', Agenda.IndexOf('/') + 1) + 1) + 1).Split(';', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < eventos.Length; i += 2)
            {
                var ini = eventos[i].Split(','); var fim = eventos[i + 1].Split(',');
                if (fim.Length < 5 || fim[4] != "1") continue;
                int dia = int.Parse(ini[2]);
                bool hoje = dia == diaSemana || dia == 8 || (dia == 9 && diaSemana <= 5) || (dia == 10 && diaSemana <= 6) || (dia == 11 && diaSemana >= 6);
                var de = new TimeSpan(int.Parse(ini[0]), int.Parse(ini[1]) * 10, 0);
                var ate = new TimeSpan(int.Parse(fim[0]), int.Parse(fim[1]) * 10, 0);
                if (hoje && agora.TimeOfDay >= de && agora.TimeOfDay < ate) return 2;
            }
            return 0;
        }

        /// <summary>The status line: at least 38 comma-separated fields, computed from the state.</summary>
        public string Status()
        {
            string i(double v) => ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture);
            var f = new string[38];
            f[0] = Ligado ? "10" : "11";
            f[1] = Falha.ToString();
            f[2] = Chama ? "1" : "0";
            f[3] = Ignicoes.ToString();
            f[4] = HorasCombustao.ToString();
            f[5] = HorasStandby.ToString();
            f[6] = i(Entrada * 10);
            f[7] = i(Saida * 10);
            f[8] = i(Entrada * 10);
            f[9] = i(PotenciaMaxima * 100);
            f[10] = i(Entrada * 100);
            f[11] = i(Saida * 100);
            f[12] = i(Vazao * 100);
            f[13] = i(VazaoAcionamento * 100);
            f[14] = i(VazaoDesligamento * 100);
            f[15] = Chama ? "4500" : "0";
            f[16] = "0";
            f[17] = Prioridade + ":pri";
            f[18] = Passo.ToString();
            f[19] = Serial;
            f[20] = Contador.ToString();
            f[21] = Pareado ? "1" : "0";
            f[22] = Firmware;
            f[23] = Modelo.ToString();
            f[24] = "0";
            f[25] = Mac;
            f[26] = f[27] = f[28] = "0";
            f[29] = BanhoMin.ToString();
            f[30] = TodosBanhos ? "1" : "0";
            f[31] = UmBanho ? "1" : "0";
            f[32] = BanhoSeg.ToString();
            f[33] = PrecoAgua.ToString();
            f[34] = PrecoGas.ToString();
            f[35] = PreAquecimentoDisponivel ? "1" : "0";
            f[36] = EstadoPreAquecimento().ToString();
            f[37] = SinalWifi.ToString();
            return string.Join(",", f);
        }

        /// <summary>Answers one command of the app.</summary>
        public string Comando(string comando)
        {
            lock (sync)
            {
                Recebidos.Add(comando);
                Atualiza();
                var p = comando.Split('/');
                switch (p[0])
                {
                    case "bus": return Status();
                    case "inc": return Passa(+1);
                    case "dec": return Passa(-1);
                    case "lig":
                        Ligado = !Ligado;
                        Atualiza();
                        return Status();
                    case "connect": return "Conectado MAC:" + Mac;
                    case "connected": return Mac;
                    case "ap":
                        Modo = "ap";
                        return "OK";
                    case "monitor_user":
                        MonitorUser = true;
                        Pareado = false;
                        return "OK";
                    case "pre_heat_set_date_time":
                        var hora = new TimeSpan(int.Parse(p[2]), int.Parse(p[1]), 0);
                        relogio = DateTime.UtcNow.Date + hora - DateTime.UtcNow;
                        diaSemana = int.Parse(p[3]);
                        return "OK";
                    case "pre_heat_get_params": return Agenda;
                    case "pre_heat_set_params":
                        Agenda = comando.Substring("pre_heat_set_params/".Length);
                        return Agenda;
                    case "pre_heat_ciclo_unico":
                        cicloUnicoAte = DateTime.UtcNow.AddSeconds(60);
                        return "OK";
                    case "pre_heat_off_ciclo_unico":
                        cicloUnicoAte = DateTime.MinValue;
                        return "OK";
                    case "tempo_banho":
                        int n(string s) => int.TryParse(s, out var v) ? v : 0;
                        BanhoMin = n(p[1]);
                        TodosBanhos = p[2] == "True";
                        UmBanho = p[3] == "True";
                        BanhoSeg = n(p[4]);
                        PrecoAgua = n(p[5]);
                        PrecoGas = n(p[6]);
                        return "OK";
                    case "exaust":
                        autoTesteInicio = DateTime.UtcNow;
                        autoTesteVazaoMax = Vazao;
                        return "OK";
                    case "status_exaust": return AutoTeste();
                    case "detalhes_erro":
                        int k = int.Parse(p[1]);
                        return k >= 0 && k < Falhas.Count ? Falhas[k] : "0";
                    case "historico_falhas": return string.Join(";", Falhas.Select(l => l.Split(',')[1]));
                    case "historico_uso": return string.Join(";", Usos);
                }
                if (comando.StartsWith("ip:") && comando.EndsWith(":pri"))
                {
                    Prioridade = comando.Substring(3, comando.Length - 7);
                    return "OK";
                }
                if (comando.StartsWith("SSID:") && comando.EndsWith(":FIM"))
                {
                    var c = comando.Split(':');
                    RedeCasa = c[1];
                    if (int.TryParse(c[5], out var modelo) && modelo >= 1 && modelo <= 16) Modelo = modelo;
                    Modo = "lan";
                    return "OK";
                }
                return "?";
            }
        }

        /// <summary>One step up or down, to the next step the model's table holds.</summary>
        string Passa(int direcao)
        {
            var passos = Passos;
            int atual = passos.IndexOf(Passo);
            if (atual < 0) atual = passos.Count(s => s < Passo) - (direcao > 0 ? 1 : 0);
            int novo = Math.Max(0, Math.Min(passos.Count - 1, atual + direcao));
            Passo = passos[novo];
            return Status();
        }

        /// <summary>The self-test rises 5% a second; at 100% enough water flow passes and too
        /// little gives 2.</summary>
        string AutoTeste()
        {
            int porcento = autoTesteInicio == null ? 0 : Math.Min(100, (int)(DateTime.UtcNow - autoTesteInicio.Value).TotalSeconds * 5);
            string resultado = porcento < 100 ? "9" : Falha != 0 ? "0" : autoTesteVazaoMax >= VazaoAcionamento ? "1" : "2";
            string i(double v) => ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture);
            return string.Join(",", porcento, resultado, "_", i(Chama ? PotenciaMaxima * porcento : 0), i(PotenciaMaxima * 100), "_", i(Vazao * 100), i(VazaoAcionamento * 100), Chama ? "450" : "0");
        }

        /// <summary>What a person does at the heater; returns what the heater's display would say.</summary>
        public string Console(string linha)
        {
            var p = linha.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return "";
            lock (sync)
            {
                switch (p[0])
                {
                    case "agua":
                        Atualiza();
                        Vazao = double.Parse(p[1], CultureInfo.InvariantCulture);
                        break;
                    case "falha":
                        int codigo = int.Parse(p[1]);
                        if (codigo != 0 && codigo != Falha)
                        {
                            Falha = codigo;
                            Falhas.Insert(0, Status());
                        }
                        Falha = codigo;
                        break;
                    case "botao":
                        if (MonitorUser) Pareado = true;
                        break;
                    case "horas":
                        HorasCombustao = int.Parse(p[1]);
                        HorasStandby = int.Parse(p[2]);
                        break;
                    case "firmware":
                        Firmware = p[1];
                        break;
                    case "modelo":
                        Modelo = int.Parse(p[1]);
                        break;
                    case "estado":
                        break;
                    default:
                        return "comandos: agua <l/min> | falha <código, 0 limpa> | botao | horas <combustão> <stand-by> | firmware <aaaa-mm-dd> | modelo <1-16> | estado";
                }
                Atualiza();
                return Status();
            }
        }
    }
}
