/*
 * Side menu of a master-detail layout. Most buttons set four static stop flags on other view
 * models and pages, then await the Detail main page's NavigateFromMenu with the target page's enum
 * value cast to int. Depuração sets Stopdep, Controle sets Stopbusc and the Wi-Fi change sets
 * StopAp to true, while every other path sets all four to false. The Wi-Fi and model changes ask
 * for confirmation and then replace the whole MainPage instead of navigating inside Detail.
 */
using System;
using AppEvrimex.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using AppEvrimex.Model;

namespace AppEvrimex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Master : ContentPage
	{
		/// <summary>
		/// Public and static so other pages can read it; in this class it is only ever set to true,
		/// never cleared.
		/// </summary>
		static public bool trocar_wifi = false;
		/// <summary>
		/// Set to true at the end of a confirmed, permitted Wi-Fi change; not reset here.
		/// </summary>
		static public bool request_location = false;
		/// <summary>
		/// Read again on each access; the `as` cast yields null once MainPage is anything other
		/// than a Detail, so the handlers below then throw when they call NavigateFromMenu.
		/// </summary>
		Detail Navigate_ => Xamarin.Forms.Application.Current.MainPage as Detail;


		public Master()
		{
			InitializeComponent();

			// Shows the app's version string from Xamarin.Essentials AppInfo.
			label_versionName.Text = AppInfo.VersionString;
			btnDepuração.Clicked += async (sender, e) =>
			{
				// Only this button sets the debug flag true; the other three are cleared before
				// navigating.
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = true;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.depuracao);
			};

			btnHistórico.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.historico);
			};

			btnSobre.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.sobre);
			};

			btnControle.Clicked += async (sender, e) =>
			{
				// Only this button sets Stopbusc true; the rest are cleared.
				ViewModelControle.Stopbusc = true;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
			};

			btnErros.Clicked += async (sender, e) => {

				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.erros);
			};

			btnWiFiConfig.Clicked += (sender, e) =>
			{
				popUpWiFi();
			};
			btnConfigurações.Clicked += (sender, e) =>
			{
				popUpModelos();
			};
			btnConviteConfig.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.conviteConfig);
			};

			btnModelos.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.modelos);
			};

			btntuto.Clicked += async (sender, e) =>
			{
				try
				{
					// SystemPreferred lets the platform choose an in-app browser where one is
					// available.
					await Xamarin.Essentials.Browser.OpenAsync("https://www.manufacturer.example/App_Controlador_Procedimento_de_Instalacao/Instalando_e_Conhecendo_o_Aplicativo.pdf", BrowserLaunchMode.SystemPreferred);
				}
				catch (Exception)
				{
					// No browser may be installed on the device.
				}
			};

			btntermos.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.termos);
			};

			btnupdate.Clicked += async (sender, e) =>
			{
				// Set before navigating so the update page is reached with this flag already true;
				// nothing here resets it.
				ViewModelControle.atualização_automatica = true;
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.atualizacao);
			};

			btnPerfil.Clicked += async (sender, e) =>
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;

				await Navigate_.NavigateFromMenu((int)Detail.paginas.perfil);
			};

		}

		/// <summary>
		/// Async void, so the caller cannot await it or catch its exceptions.
		/// </summary>
		async void popUpWiFi()
		{ 
			var dependency_rede = DependencyService.Get<iPlataform>();
			
			bool answer = await DisplayAlert("Atenção!", "Deseja mesmo trocar de rede Wi-Fi?", "Sim", "Não");
			if (answer == true)
			{
				// Location permission is required; if it is denied, only an alert is shown and no
				// flag or page changes.
				if (await dependency_rede.request_location((int)iPlataform.permission_type.location))
				{
					trocar_wifi = true; 
					ViewModelControle.Stopbusc = false;
					ViewModelDepuração.Stopdep = false;
					AutoTestePage.StopAuto = false;
					ViewModelAP.StopAp = true;
					// The main page is swapped before the device requests, so from here Navigate_
					// is null until a Detail is set again.
					Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new RedeConectar());
					// The two requests go out in sequence, "ap" first, and then the stored IP
					// preference is cleared.
					await ClientESP.Current._getESP("ap");
					await ClientESP.Current._getESP("ip:null:pri");
					Preferences.Set("IP", null);
					request_location = true;
				}
				else
				{
					dependency_rede.AlertShow("Sem a localização não é possível trocar de rede!");
				} 

			}
			 
			 
		}

		async void popUpModelos()
		{

			bool answer = await DisplayAlert("Atenção!", "Deseja mesmo trocar o modelo?", "Sim", "Não");
			if (answer == true)
			{
				ViewModelControle.Stopbusc = false;
				ViewModelDepuração.Stopdep = false;
				AutoTestePage.StopAuto = false;
				ViewModelAP.StopAp = false;
				// The string argument tells ModelsChoice which page it was opened from.
				Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ModelsChoice("MasterPage"));

			}

		}
		private void BtnSair(object sender, EventArgs e)
        {
			// Asks the platform service to finish, which ends the app.
			AppEvrimex.Model.iPlataform dependency = DependencyService.Get<AppEvrimex.Model.iPlataform>();
			dependency.finish();
		}

	}
}
