/*
 * Finds a device on the phone's local network by probing hosts and asking each reachable one for
 * an identifier. Ping_Arp picks the expected MAC, reads the phone's IPv4 address, builds the
 * three-octet prefix and subscribes to the "Connect" message. Inicio then starts five threads,
 * each probing a slice of last octets and publishing every reachable address on that message. ESP
 * queries that address over HTTP; the first reply equal to the expected MAC stores the address and
 * sets instances to 1, which stops every slice. Each slice bumps request when it ends, and once
 * all five end without a match, Verifica_ip tries to join the Wi-Fi network named by
 * ViewModelAP.AquecedorSSID.
 */
using AppEvrimex.Model;
using AppEvrimex.Pages;
using AppEvrimex.ViewModel;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static AppEvrimex.App;
using static Xamarin.Essentials.Permissions;

namespace AppEvrimex.Droid
{
    public class PingIP
    {
        /// <summary>
        /// One shared instance, built on the first read of Current. The static fields below are
        /// also shared by every run and every scan thread.
        /// </summary>
        private static Lazy<PingIP> _Lazy = new Lazy<PingIP>(() => new PingIP());
        /// <summary>
        /// Holds 0 while searching and 1 after a match. Every scan loop checks it before each
        /// probe, and Verifica_ip acts only while it is 0.
        /// </summary>
        private static int instances = 0;
        /// <summary>
        /// Counts the scan threads that have ended in the current run; five means the run is over.
        /// </summary>
        private static int request = 0;
        private static ObservableCollection<string> activeIPs = new ObservableCollection<string>();
        private int verifica = 0;
        /// <summary>
        /// A reply from /connected must equal this value exactly for its host to be accepted.
        /// </summary>
        private string Mac_address_salvo;
        /// <summary>
        /// Set by the first matching reply, so later matches from other hosts in the same run do
        /// nothing. Ping_Arp clears it at the start of each search.
        /// </summary>
        bool flag = false;

        private Detail Navigate_ => Application.Current.MainPage as Detail;


        public static PingIP Current
        {
            get
            {
                return _Lazy.Value;
            }
        }
        /// <summary>
        /// Milliseconds each host gets to answer IsReachable. When no host answers, a 50-host slice
        /// takes about 50 × 650 ms = 32.5 s.
        /// </summary>
        public int TimeOut { get; set; } = 650;
        /// <summary>
        /// The first three octets plus a trailing dot, for example "192.168.4."; the scan loops
        /// append the last octet.
        /// </summary>
        public string BaseIP { get; set; }

        /// <summary>
        /// The raw octets from GetIp. Inicio reads the third one to choose the scan order.
        /// </summary>
        private string[] base_ip { get; set; }

        /// <summary>
        /// Entry point for a search. Because it is async void, callers cannot await it; it returns
        /// once the threads start or the error alert closes. The counters are reset here because
        /// the singleton is reused across searches.
        /// </summary>
        public async void Ping_Arp()
        {
            iPlataform iPlataform = DependencyService.Get<iPlataform>();
            flag = false;
            verifica = 0;

            instances = 0;
            request = 0;

            ViewModelControle.Stopbusc = false;


            // A current MAC takes precedence. Otherwise the saved models are loaded and element
            // [0,1] of the saved table is used.
            if (ModelosSalvos.Mac_atual == null)
            {
                ModelosSalvos.Modelos_Salvos();
                Mac_address_salvo = ModelosSalvos.Mac_salvo[0, 1];
            }
            else
            {
                Mac_address_salvo = ModelosSalvos.Mac_atual;
            }

            // GetIp may call the platform up to ten times, so it runs off the calling thread.
            await Task.Run(() =>
            {
                base_ip = GetIp();
            });

            BaseIP = base_ip[0] + "." + base_ip[1] + "." + base_ip[2] + ".";

            // This is the prefix produced by GetIp's all-"0" default, so the search is abandoned.
            if (BaseIP.Equals("0.0.0."))
            {
                ViewModelRoteador.finding_esp = false;

                if (PopupNavigation.Instance.PopupStack.Count > 0) await PopupNavigation.Instance.PopAsync(true);
                PopUpAlert alert = new PopUpAlert("Atenção", "Ocorreu um erro. O Aplicativo será encerrado.", "", "OK", false);
                await PopupNavigation.Instance.PushAsync(alert);
                await alert.PopupClosedTask;
                // The platform service closes the app only after the user has dismissed the alert.
                iPlataform.finish();
            }
            else
            {
                // Each reachable host is checked about 1 s after it answers, unless a match has
                // already stopped the search. One subscription serves every run, and it exists
                // before the scan threads start.
                MessagingCenter.Unsubscribe<PingIP, string>(this, "Connect");
                MessagingCenter.Subscribe<PingIP, string>(this, "Connect", async (sender, arg) =>
                {
                    if (ViewModelControle.Stopbusc == false)
                    {
                        await Task.Delay(1000);
                        ESP(arg);
                    }
                });

                Inicio();
            }
        }

        /// <summary>
        /// Asks the platform for the phone's IPv4 address until it starts with 192.168, at most ten
        /// times; after that the last address is used as it is. If every reply is null, the
        /// result stays {"0","0","0","0"}.
        /// </summary>
        public string[] GetIp()
        {
            iPlataform iPlataform = DependencyService.Get<iPlataform>();
            string ipEndereco = null;
            int loop = 0;
            string[] ip = new string[] { "0", "0", "0", "0" };  //ERRO DE CONEXÃO, APP FECHA.
            do
            {
                ipEndereco = iPlataform.GetIp();
                if (ipEndereco != null)
                {
                    ip = ipEndereco.Split('.');
                    loop += 1;
                }
                else
                {
                    loop += 1;
                }
            } while (loop <= 9 && (int.Parse(ip[0]) != 192 || int.Parse(ip[1]) != 168 || ip == null));
            return ip;
        }

        /// <summary>
        /// Runs from the "Connect" handler, so several calls can be in flight at once. The flag is
        /// set right after the comparison, with no await between the two.
        /// </summary>
        public async void ESP(string Ip_para_salvar)
        {
            string Menssage = await ClientESP.Current.Get_FindESP("http://"+ Ip_para_salvar +"/connected");
            if (Menssage != null && Menssage.Equals(Mac_address_salvo) && flag == false)
            {
                // Setting instances to 1 makes each scan loop break at its next check. It also
                // stops Verifica_ip from acting when those threads finish.
                instances = 1;
                flag = true;
                // Setting Stopbusc to true makes the "Connect" handler ignore any further hosts
                // that answer.
                Preferences.Set("IP", Ip_para_salvar);
                ViewModelControle.Stopbusc = true;
                await Task.Delay(100);
                // The UI is reset only when App.init is false. In that case the stop flags are
                // cleared, MainPage is replaced with a new Detail and the top popup is closed.
                if (App.init == false)
                {
                    ViewModelRoteador.finding_esp = false;
                    ViewModelAP.StopAp = false;
                    ViewModelDepuração.Stopdep = false;
                    AutoTestePage.StopAuto = false;
                    ViewModelControle.Stopbusc = true;
                    ViewModelRoteador.StopRot = false;
                    App.init = false;
                    Controle.flag = false;

                    await Task.Delay(100);
                    try
                    {
                        // BeginInvokeOnMainThread only queues the page swap. The catch therefore
                        // sees only errors raised while queuing, not errors raised while Detail is
                        // being built.
                        Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new Detail(); });
                    }
                    catch (Exception)
                    {
                        ViewModelRoteador.finding_esp = false;
                    }

                    if (PopupNavigation.Instance.PopupStack.Count > 0) await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }

        /// <summary>
        /// Starts a fresh run. Each of the five threads owns one slice, and activeIPs is emptied.
        /// </summary>
        public void Inicio()
        {
            instances = 0;
            request = 0;
            activeIPs.Clear();

            // With a third octet of "43", each slice is probed from its middle outward, covering
            // 1–49, 50–100, 101–149, 150–200 and 201–254. Otherwise the slices are probed in
            // ascending order: 1–49, 50–99, 100–149, 150–199 and 200–253.
            if (base_ip[2].Equals("43"))
            {
                Thread thread = new Thread(() =>
                {
                    varredura();
                });
                thread.Start();

                Thread thread1 = new Thread(() =>
                {
                    varredura1();
                });
                thread1.Start();

                Thread thread2 = new Thread(() =>
                {
                    varredura2();
                });
                thread2.Start();

                Thread thread3 = new Thread(() =>
                {
                    varredura3();
                });
                thread3.Start();

                Thread thread4 = new Thread(() =>
                {
                    varredura4();
                });
                thread4.Start();
            }
            else
            {
                Thread thread = new Thread(() =>
                {
                    Ip_0_50();
                });
                thread.Start();

                Thread thread1 = new Thread(() =>
                {
                    Ip_50_100();
                });
                thread1.Start();

                Thread thread2 = new Thread(() =>
                {
                    Ip_100_150();
                });
                thread2.Start();

                Thread thread3 = new Thread(() =>
                {
                    Ip_150_200();
                });
                thread3.Start();

                Thread thread4 = new Thread(() =>
                {
                    Ip_200_254();
                });
                thread4.Start();
            }
        }

        public void varredura()
        {
            // An exception from a lookup or probe ends this slice early and is swallowed by the
            // empty catch.
            try
            {
                // Probe order is 25; 26, 24; 27, 23; and so on up to 49, 1. So 25 passes cover
                // 25–49 going up and 24–1 going down.
                for (int i = 0; i < 25; i++)
                {
                    if (instances == 1) break;
                    string IP_seq = BaseIP + (25 + i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }

                    // At i = 0 the downward address would be 25 again, so that probe is skipped.
                    if (i == 0) continue;
                    IP_seq = BaseIP + (25 - i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }
                }
            }
            catch { }
            finally
            {
                // Runs whether the loop finished, stopped early or failed, so every thread is
                // counted.
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void varredura1()
        {
            try
            {
                // 26 passes cover 75–100 going up and 74–50 going down; the extra pass reaches
                // 100.
                for (int i = 0; i < 26; i++)
                {
                    if (instances == 1) break;
                    string IP_seq = BaseIP + (75 + i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }

                    if (i == 0) continue;
                    IP_seq = BaseIP + (75 - i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void varredura2()
        {
            try
            {
                // Covers 125–149 going up and 124–101 going down.
                for (int i = 0; i < 25; i++)
                {
                    if (instances == 1) break;
                    string IP_seq = BaseIP + (125 + i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }

                    if (i == 0) continue;
                    IP_seq = BaseIP + (125 - i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void varredura3()
        {
            try
            {
                // 26 passes cover 175–200 going up and 174–150 going down.
                for (int i = 0; i < 26; i++)
                {
                    if (instances == 1) break;
                    string IP_seq = BaseIP + (175 + i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }

                    if (i == 0) continue;
                    IP_seq = BaseIP + (175 - i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void varredura4()
        {
            string IP_seq;
            int i = 200;
            try
            {
                // 30 upward passes cover 225–254. Downward probes run only for i = 1..24, giving
                // 224–201.
                for (i = 0; i < 30; i++)
                {
                    if (instances == 1) break;
                    IP_seq = BaseIP + (225 + i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }

                    // Stopping the downward probes at i = 25 keeps 200, which is already in
                    // varredura3's slice, from being probed twice.
                    if (i == 0 || i >= 25) continue;
                    IP_seq = BaseIP + (225 - i).ToString();
                    if (Java.Net.InetAddress.GetByName(IP_seq).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP_seq);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void Ip_0_50()
        {
            try
            {
                // Starts at 1, which skips the .0 network address.
                for (var i = 1; i < 50; i++)
                {
                    if (instances == 1) break;
                    string IP = BaseIP + i.ToString();
                    if (Java.Net.InetAddress.GetByName(IP).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void Ip_50_100()
        {
            try
            {
                for (var i = 50; i < 100; i++)
                {
                    if (instances == 1) break;
                    string IP = BaseIP + i.ToString();
                    if (Java.Net.InetAddress.GetByName(IP).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void Ip_100_150()
        {
            try
            {
                for (var i = 100; i < 150; i++)
                {
                    if (instances == 1) break;
                    string IP = BaseIP + i.ToString();
                    if (Java.Net.InetAddress.GetByName(IP).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void Ip_150_200()
        {
            try
            {
                for (var i = 150; i < 200; i++)
                {
                    if (instances == 1) break;
                    string IP = BaseIP + i.ToString();
                    if (Java.Net.InetAddress.GetByName(IP).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public void Ip_200_254()
        {
            int i = 200;
            try
            {
                // The upper bound is exclusive, so this slice covers 200–253.
                for (i = 200; i < 254; i++)
                {
                    if (instances == 1) break;
                    string IP = BaseIP + i.ToString();
                    if (Java.Net.InetAddress.GetByName(IP).IsReachable(TimeOut))
                    {
                        MessagingCenter.Send<PingIP, string>(this, "Connect", IP);
                    }
                }
            }
            catch { }
            finally
            {
                Interlocked.Increment(ref request);
                Verifica_ip();
            }
        }

        public async void Verifica_ip()
        {
            // Called at the end of every slice, from the scan threads. If a match set instances to
            // 1, nothing below runs. Otherwise the run found no device, and the code tries to join
            // the network named by AquecedorSSID.
            iPlataform iPlataform = DependencyService.Get<iPlataform>();

            // Only the call that takes the count of five back to zero goes on.
            if (instances == 0 && request >= 5 && Interlocked.Exchange(ref request, 0) >= 5)
            {
                if (verifica < 0) 
                {

                    verifica += 1;
                    request = 0;
                    Inicio();
                }
                else
                {
                    verifica = 0;
                    instances = 0;
                    request = 0; //reset
                    long millis_temp = 0;
                    string wifi;
                    int count = 0;
                    int i = 0;

                    // The loop ends when the connected SSID contains AquecedorSSID, or when the
                    // attempts below run out.
                    while (true)
                    {
                        i += 1;
                        // Only a version string of exactly "10" takes this branch. Any other
                        // value, such as "10.0", goes to the timed retries in the else branch.
                        if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android && Xamarin.Essentials.DeviceInfo.VersionString.Equals("10"))
                        {
                            var time = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                            // millis_temp limits the popups: the next one may appear only 500 ms
                            // after the previous one closed. While flag_panel_connection_android_q
                            // is true, no popup is shown and the loop only polls the SSID.
                            if (time > millis_temp && ViewModelAP.flag_panel_connection_android_q == false)
                            {
                                wifi = iPlataform.SSIDConnected();
                                if (wifi.Contains(ViewModelAP.AquecedorSSID)) break;

                                PopUpAlert alert = new PopUpAlert("Atenção", "Conecte-se em \"" + ViewModelAP.AquecedorSSID + "\", senha: \"" + ViewModelAP.AquecedorPASS + "\"", "Cancelar", "Conectar", false);
                                await PopupNavigation.Instance.PushAsync(alert);
                                // Each true result from the popup calls Connected. The first two
                                // true results raise count from 0 to 1 and then to 2. A third true
                                // result finds count greater than 1 and leaves the loop. A false
                                // result just allows another popup 500 ms later.
                                if (await alert.PopupClosedTask)
                                {
                                    if (count > 1) break;
                                    count++;
                                    ViewModelAP.flag_panel_connection_android_q = true;
                                    await iPlataform.Connected(ViewModelAP.AquecedorSSID, ViewModelAP.AquecedorPASS);
                                }
                                time = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                millis_temp = time + 500;
                            }
                        }
                        else
                        {
                            // On the other branch, passes 1 and 2 each call Connected and then
                            // wait 5 s, and pass 3 exits. The whole branch takes about 10 s plus
                            // the connect time.
                            if (i > 2) break;
                            await iPlataform.Connected(ViewModelAP.AquecedorSSID, ViewModelAP.AquecedorPASS);
                            await Task.Delay(5000);
                        }
                        wifi = iPlataform.SSIDConnected();
                        if (wifi.Contains(ViewModelAP.AquecedorSSID)) break;
                    }

                    // Clears every remaining popup, including one left open on the Android 10
                    // branch, before the final alert is shown.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync(true);
                    }

                    ViewModelRoteador.finding_esp = false;

                    // count selects which alert to show. It is below 2 for every run on the other
                    // branch and for Android 10 runs with fewer than two confirmed attempts. One
                    // of the two alerts is pushed even when the loop ended on a matching SSID.
                    if (count < 2)
                    {
                        PopUpAlert fb = new PopUpAlert("Atenção", "Ocorreu um erro. Verifique a senha e tente novamente!", "", "OK", false);
                        await PopupNavigation.Instance.PushAsync(fb);
                    }
                    else
                    {
                        PopUpAlert fb = new PopUpAlert("Atenção", "Não foi possível encontrar o módulo, verifique a senha e tente novamente!", "", "OK", false);
                        await PopupNavigation.Instance.PushAsync(fb);
                    }
                }
            }
        }
    }
}
