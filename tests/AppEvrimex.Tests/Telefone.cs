using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using HeaterStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppEvrimex.Tests
{
    /// <summary>
    /// The app started as Android starts it (the launcher), on a phone in the Wi-Fi LAN, driven
    /// through its screen commands; the heater stand-in runs in this process at 192.168.43.50.
    /// </summary>
    public sealed class Telefone : IDisposable
    {
        public static Heater Aquecedor { get; private set; }
        public static readonly string Raiz = AchaRaiz();
        readonly Process processo;
        readonly StringBuilder saida = new StringBuilder();
        readonly BlockingCollection<string> respostas = new BlockingCollection<string>();
        public readonly string Preferencias;

        static string AchaRaiz()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "README.md"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>A new heater, as just plugged in.</summary>
        public static Heater NovoAquecedor()
        {
            Aquecedor?.Stop();
            Aquecedor = new Heater();
            Aquecedor.Start("192.168.43.50:80");
            return Aquecedor;
        }

        /// <summary>Preferences of a phone already paired with the heater on the home network.</summary>
        public static string Pareado()
        {
            var arquivo = Path.GetTempFileName();
            var mac = Aquecedor.Mac;
            File.WriteAllText(arquivo, $"Login=True\nIP=192.168.43.50\nSSID=\"Casa\"\nPASS=senha123\nDirect=False\nMAC=3,{mac},\nModelos_salvos=3;{mac}\n");
            return arquivo;
        }

        public Telefone(string preferencias = null, string wifi = null, bool semEndereco = false)
        {
            Preferencias = preferencias ?? Path.GetTempFileName();
            if (preferencias == null) File.Delete(Preferencias);
            var launcher = Path.Combine(Path.GetDirectoryName(typeof(Telefone).Assembly.Location), "Launcher.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            if (semEndereco)
            {
                // A phone whose Wi-Fi holds no LAN address: a network of its own, where its name
                // maps to no LAN address either.
                var hosts = Path.GetTempFileName();
                File.WriteAllText(hosts, "127.0.0.1 localhost\n127.0.1.1 " + Environment.MachineName + "\n");
                info.FileName = "unshare";
                foreach (var a in new[] { "-n", "-m", "sh", "-c", $"mount --bind {hosts} /etc/hosts && exec dotnet {launcher}" }) info.ArgumentList.Add(a);
            }
            else info.ArgumentList.Add(launcher);
            info.Environment["EVRIMEX_PREFS"] = Preferencias;
            info.Environment["EVRIMEX_AQUECEDOR_IP"] = "192.168.43.50";
            if (wifi != null) info.Environment["PHONE_WIFI_JOINED"] = wifi;
            processo = Process.Start(info);
            processo.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) { respostas.CompleteAdding(); return; }
                lock (saida) saida.AppendLine(e.Data);
                if (e.Data.StartsWith("#")) respostas.Add(e.Data);
            };
            processo.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (saida) saida.AppendLine(e.Data); };
            processo.BeginOutputReadLine();
            processo.BeginErrorReadLine();
        }

        public string Saida { get { lock (saida) return saida.ToString(); } }

        public string Comando(string linha)
        {
            processo.StandardInput.WriteLine(linha);
            processo.StandardInput.Flush();
            return respostas.TryTake(out var r, TimeSpan.FromSeconds(120)) ? r : "#sem resposta";
        }

        /// <summary>Waits until the screen or a notice shows the text.</summary>
        public void Esperar(string texto)
        {
            var r = Comando("esperar " + texto);
            // The launcher ends with the app, so the app's end is read from what it printed.
            bool encerrado = r == "#sem resposta" && processo.WaitForExit(5000) && Saida.Contains(texto);
            Assert.True(r == "#ok" || encerrado, $"não apareceu: {texto}\n{Ultimas()}");
        }

        public void Tocar(string alvo)
        {
            Esperar(alvo.Split('#')[0]);
            Ok(Comando("tocar " + alvo.Replace(' ', '_')));
        }

        public void Digitar(string alvo, string texto)
        {
            Esperar(alvo.Split('#')[0]);
            Ok(Comando($"digitar {alvo.Replace(' ', '_')} {texto}"));
        }

        public void Ok(string resposta) => Assert.True(resposta == "#ok", resposta + "\n" + Ultimas());

        public string Tela()
        {
            Comando("tela");
            return Ultimas();
        }

        string Ultimas()
        {
            var texto = Saida;
            return texto.Length > 3000 ? texto.Substring(texto.Length - 3000) : texto;
        }

        /// <summary>The first start by Wi-Fi, up to the serial number (terms, model, plug, the heater's network).</summary>
        public void AteAutenticacao(string modo = "Via Roteador")
        {
            Tocar("Permitir");
            Esperar("Aceitar");
            Tocar("Aceitar");
            Esperar("REU-E270");
            Tocar("REU-E270");
            Tocar("Feito");
            Esperar("Desconecte");
            Tocar("Feito");
            Esperar("Formas de controle");
            Tocar(modo);
            Esperar("Autenticar com o aquecedor");
        }

        /// <summary>Goes on to the home network's password, the serial number typed.</summary>
        public void AteSenhaDaRede()
        {
            AteAutenticacao();
            Digitar("Número serial", Aquecedor.Serial);
            Tocar("Autenticar");
            Esperar("Etapa 5/5");
        }

        public void Menu(string item)
        {
            // At a person's pace: a page picked from the menu closes the menu 100 ms after it shows.
            Thread.Sleep(300);
            Ok(Comando("menu"));
            Esperar(item);
            Tocar(item);
        }

        public void Dispose()
        {
            try { processo.StandardInput.Close(); } catch { }
            if (!processo.WaitForExit(3000)) processo.Kill(true);
        }
    }
}
