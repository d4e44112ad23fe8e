/*
 * Runs a device self-test screen. After the user confirms a warning, it sends an "exaust" request
 * through ClientESP, then polls "status_exaust" once per second and shows the returned fields on
 * labels and a progress bar. The timer started in the constructor keeps ticking while the static
 * StopAuto is true, and each tick polls only while btn_inicia is set. At 100% the result code
 * picks the OK view or an error text and clears btn_inicia. Leaving by back press or the return
 * handler sets StopAuto false, ending the timer, and opens the control page.
 */
using AppEvrimex.Model;
using AppEvrimex.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppEvrimex.Pages {
	public partial class AutoTestePage : ContentPage {
		/// <summary>
		/// Fields of the last status reply, by index: 0 percent, 1 result code, 3 and 4 power, 6
		/// and 7 flow, 8 fan.
		/// </summary>
		string[] progresso;
		bool btn_inicia;

		/// <summary>
		/// Static, so the value is shared by every instance of this page.
		/// </summary>
		static bool _StopAuto = true;

		Detail Navigate_{
            get {
				return Application.Current.MainPage as Detail;
			}
                }
		public static bool StopAuto
		{
			get
			{
				return _StopAuto;
			}
				set {
				_StopAuto = value;
			}
		}

		public AutoTestePage () {  
			InitializeComponent ();
			StopAuto = true;

			ViewModelAP.StopAp = false;
			ViewModelDepuração.Stopdep = false;
			ViewModelControle.Stopbusc = false;
			btnAutoTesteStart.IsVisible = true;
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				// The poll runs on a background task so the timer callback returns at once; label
				// changes are posted back to the main thread.
				Task.Factory.StartNew(async () =>
				{
					if (btn_inicia)
					{
						progresso = await ClientESP.Current._getESP("status_exaust");
						if (progresso != null)
						{
							// ProgressTo takes 0 to 1, so a reply of "40" becomes 0.4.
							float percent = (float.Parse(progresso[0]) / 100.0f);

							// Values arrive in hundredths, so "1250" shows as 12.5; field 8 is in
							// tenths.
							float Pot_teste = float.Parse(progresso[3]) / 100;

							Device.BeginInvokeOnMainThread(() =>
							{
								potReal.Text = "Pot. Real: " + (Pot_teste).ToString() + " kcal/min";
								pot_Teste_Max.Text = "Pot. Max.: " + (float.Parse(progresso[4])/100).ToString() + " kcal/min";
								vazao.Text = "Vazão: " + (float.Parse(progresso[6])/100).ToString() + " l/min";
								vazao_Teste_Min.Text = "Vazão min.: " + (float.Parse(progresso[7])/100).ToString() + " l/min";
								ventoinha.Text = "Ventoinha: " + (float.Parse(progresso[8])/10).ToString();
								LabelPercent.Text = progresso[0].ToString() + "%";
							});
							// From 5% onward the user is told to open the water flow fully.
							if (int.Parse(progresso[0]) >= 5)
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									Orientacao.Text = "Abra o fluxo de água no máximo.";
								});
							}
							// At 100 the result code in field 1 picks the outcome. "1" shows OK,
							// and "0", "2", "3" and "4" each show an error text. Any other code
							// leaves btn_inicia set, so polling continues.
							if (int.Parse(progresso[0]) == 100)
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									Orientacao.Text = "Teste Concluído.";
								});
								if (progresso[1].Equals("1"))
								{// verifica leitura de status e altera botão para tela OK
									Device.BeginInvokeOnMainThread(() =>
									{
										_OK.IsVisible = true;
										_NOK.IsVisible = false;
										// Clearing btn_inicia stops later polls, while the timer
										// itself keeps ticking.
										btn_inicia = false;
										Status.IsVisible = false;
										btnAutoTesteStart.IsVisible = false;
									});
								}
								else if (progresso[1].Equals("0"))
								{
									// verifica leitura de status e altera botão para tela Erro
									Device.BeginInvokeOnMainThread(() =>
									{
										Status.Text = "Obstrução da saída.";
										Status.IsVisible = true;
										_OK.IsVisible = false;
										_NOK.IsVisible = false;
										btn_inicia = false;
										btnAutoTesteStart.IsVisible = false;
									});
								}
								else if (progresso[1].Equals("3"))
								{
									// verifica leitura de status e altera botão para tela Erro
									Device.BeginInvokeOnMainThread(() =>
									{
										Status.Text = "Potência não atingida.";
										Status.IsVisible = true;
										_OK.IsVisible = false;
										_NOK.IsVisible = false;
										btn_inicia = false;
										btnAutoTesteStart.IsVisible = false;
									});
								}
								else if (progresso[1].Equals("4"))
								{
									// verifica leitura de status e altera botão para tela Erro
									Device.BeginInvokeOnMainThread(() =>
									{
										Status.Text = "Temperatura acima de 60 graus.";
										Status.IsVisible = true;
										_OK.IsVisible = false;
										_NOK.IsVisible = false;
										btn_inicia = false;
										btnAutoTesteStart.IsVisible = false;
									});
								}
								else if (progresso[1].Equals("2"))
								{
									// verifica leitura de status e altera botão para tela Erro
									Device.BeginInvokeOnMainThread(() =>
									{
										Status.Text = "Vazão insuficiente.";
										Status.IsVisible = true;
										_OK.IsVisible = false;
										_NOK.IsVisible = false;
										btn_inicia = false;
										btnAutoTesteStart.IsVisible = false;
									});
								}
							}
							// Animates the bar to the new fraction over 250 ms.
							await BarraProgresso.ProgressTo(percent, 250, Easing.Linear);
						}
					}
				});
				// Returning false ends the Device timer, which happens once a leave handler sets
				// StopAuto to false.
				return StopAuto;
			});
		}

		/// <summary>
		/// Polling is enabled and the "exaust" command is sent only when the user picks "Iniciar"
		/// in the warning.
		/// </summary>
		public void BtnAutoTeste_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				var resposta = await DisplayAlert("Atenção!", "O aparelho deve estar com a tampa fechada, chaminé conectada, instalado conforme a NBR13103. A temperatura de água para ensaio poderá atingir 60 °C e a estrutura deve estar adequada para esta condição, tubulação de dreno.", "Iniciar", " Cancelar");
				if (resposta)
				{
					btn_inicia = true;
					StopAuto = true;
					btnAutoTesteStart.IsVisible = false;
					LabelPercent.IsVisible = true;
					await ClientESP.Current._getESP("exaust");
				}
			});
		}

		async void btnVOlta(object sender, EventArgs e) {
			// Unlike the constructor, this sets the control view model's stop flag before
			// returning to the control page.
			ViewModelControle.Stopbusc = true;
			ViewModelDepuração.Stopdep = false;
			StopAuto = false;
			ViewModelAP.StopAp = false;
			await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
		}

		/// <summary>
		/// Returning true consumes the hardware back press, so navigation to the control page is
		/// done here instead.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			StopAuto = false;
			Device.BeginInvokeOnMainThread(async () =>{
				
					await Navigate_.NavigateFromMenu((int)Detail.paginas.controle);
				
			});
			return true;
		}
	}
}
