// Stand-in for Android's launcher: does what Android does to start the app (create
// MainActivity, call OnCreate, run the main loop) and hands the console to the phone screen.
using System;
using System.Globalization;
using System.Threading;
using Android.Stub;

var phone = Phone.Current;
var closed = new ManualResetEventSlim();
phone.Printed += line => Console.WriteLine(line);
phone.Screen.Redrawn += text => Console.WriteLine("\n" + text + "\n> ");
phone.Closed += () => closed.Set();
Console.WriteLine("Comandos (N: número da linha, ou uma palavra dela): tocar N | digitar N texto | escolher N opção | hora N HH:mm | deslizar N valor | cartao N | fora | menu | voltar | wifi rede senha | desconectar | localizacao on|off | fundo | abrir | tela | esperar texto | sair");

// Android gives the app the device's locale as its culture, on every thread.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(Phone.Locale);
phone.OnMain(() => new AppEvrimex.Droid.MainActivity().PerformCreate(null));

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        line = line.Trim();
        if (line == "sair") break;
        if (line == "tela") { Console.WriteLine(phone.Screen.Text + "\n#ok"); continue; }
        // "esperar <texto>" waits (up to a minute and a half) until the screen or a notice shows it.
        if (line.StartsWith("esperar "))
        {
            Console.WriteLine(phone.WaitFor(line.Substring(8), 90) ? "#ok" : "#tempo esgotado: " + line.Substring(8));
            continue;
        }
        var error = phone.Screen.Do(line);
        Console.WriteLine(error == null ? "#ok" : "#erro " + error);
    }
    closed.Set();
}) { IsBackground = true }.Start();

closed.Wait();
