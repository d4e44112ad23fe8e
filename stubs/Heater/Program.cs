// Starts the heater stand-in: dotnet Heater.dll [--listen ip:port]... [--serial N] [--mac M] [--modelo N]
using System;
using System.Collections.Generic;
using HeaterStandIn;

var heater = new Heater();
var enderecos = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--listen": enderecos.Add(args[i + 1]); break;
        case "--serial": heater.Serial = args[i + 1]; break;
        case "--mac": heater.Mac = args[i + 1]; break;
        case "--modelo": heater.Modelo = int.Parse(args[i + 1]); break;
    }
}
if (enderecos.Count == 0) enderecos.Add("127.0.0.1:8080");
heater.Start(enderecos.ToArray());
Console.WriteLine("Aquecedor em " + string.Join(", ", enderecos) + ". " + heater.Console("ajuda"));
string linha;
while ((linha = Console.ReadLine()) != null) Console.WriteLine(heater.Console(linha));
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
