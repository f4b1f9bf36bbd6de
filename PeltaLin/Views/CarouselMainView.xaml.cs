/*
 * Shows a device page with three pickers, for set temperature, fan speed and mode, which the user
 * opens through button handlers and whose changes are sent through the view model. On iOS each
 * button calls VM.StopReading, waits 100 ms and focuses its picker, and the matching change
 * handler writes the chosen value into CurrentDevice and calls VM.StartReading, so the two calls
 * come in pairs around one selection. On other platforms the picker opens through its
 * FocusAndroidVersion delegate, and the handler skips both the copy and StartReading. Every change
 * ends with SendData, keyed by the name of the changed property.
 */
using PeltaLin.Resources;
using PeltaLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace PeltaLin.Views
{
	public partial class CarouselMainView : BaseContentPage
	{

		/// <summary>
		/// Cast again on each access; it yields null while no binding context is set and throws if
		/// the context is another type.
		/// </summary>
		CarouselMainViewModel VM => (CarouselMainViewModel)BindingContext;
		public bool LoadFistTime { get; set; } = true;
		public CarouselMainView()
		{
			InitializeComponent();

			// WhenFinished makes SelectedItemIndexChanged fire only once the user closes the iOS
			// picker, not while scrolling, so each choice sends data once.
			setTemperaturePicker.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
			fanPicker.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
			modePicker.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
			setTemperaturePicker.SelectedItemIndexChanged += async (s, e) =>
															{
																var binding = (CarouselMainViewModel)BindingContext;
																if(Device.RuntimePlatform == Device.iOS)
																{
																	// A null selection leaves the stored value
																	// unchanged, but the data is still sent below.
																	if(setTemperaturePicker.SelectedItem != null)
																	{
																		binding.CurrentDevice.SetTemperature = setTemperaturePicker.SelectedItem.ToString();
																	}
																	VM.StartReading();
																}
																await binding.SendData("SetTemperature", binding.CurrentDevice);
															};
			fanPicker.SelectedItemIndexChanged += async (s, e) =>
															{
																var binding = (CarouselMainViewModel)BindingContext;
																if(Device.RuntimePlatform == Device.iOS)
																{
																	if(fanPicker.SelectedItem != null)
																	{
																		binding.CurrentDevice.fanSpeed = fanPicker.SelectedItem.ToString();
																	}
																	VM.StartReading();
																}
																await binding.SendData("fanSpeed", binding.CurrentDevice);
															};
			modePicker.SelectedItemIndexChanged += async (s, e) =>
			{
															var binding = (CarouselMainViewModel)BindingContext;
				if(Device.RuntimePlatform == Device.iOS)
				{
					if(modePicker.SelectedItem != null)
					{
						binding.CurrentDevice.CurrentMode = modePicker.SelectedItem.ToString();
					}
					VM.StartReading();
				}
				await binding.SendData("CurrentMode", binding.CurrentDevice);
			};
		}
		public override bool HasRightIconButton => true;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The guard skips the refresh while no binding context is set.
			if (VM != null)
			{
				VM.RefreshProperties();
			}
			// Label texts are set on every appearance, so they take whatever Strings returns at
			// that time.
			lblNotInRange.Text = Strings.deviceNotInRange;
			lblPhoneNumber.Text = Strings.PhoneNumber;
			lblNotInRange2.Text = Strings.deviceNotInRange;
			lblPhoneNumber2.Text = Strings.PhoneNumber;
			lblFan.Text = Strings.fan;
			lblMode.Text = Strings.mode;
			lblSetTo.Text = Strings.setTo;
			lblPhone.Text = Strings.PhoneNumber;
		}

		public async void lblSetTemperature_Clicked(object sender, System.EventArgs e)
		{
			// Off is checked before manual, so a device in both states shows only the off message.
			if(VM.CurrentDevice.IsOffMode)
			{
				await DisplayAlert(string.Empty,Strings.deviceIsOff,Strings.Close);
			}
			else
			if(VM.CurrentDevice.IsManualMode)
			{
				await DisplayAlert(string.Empty, Strings.deviceInManualMode, Strings.Close);
			}
			else
			if(Device.RuntimePlatform == Device.iOS)
			{
				VM.StopReading();
				await System.Threading.Tasks.Task.Delay(100);
				setTemperaturePicker.Focus();
			}
			else
			{
				// The null-conditional call does nothing if no delegate was assigned.
				setTemperaturePicker.FocusAndroidVersion?.Invoke();
			}
		}
		public async void btnFan_Clicked(object sender, System.EventArgs e)
		{
			// An enabled fan opens the picker at once; otherwise the reasons are tried in the
			// order off, sleep, manual, and no alert appears if none holds.
			if(!VM.CurrentDevice.IsFanDisabled)
			{
				if(Device.RuntimePlatform == Device.iOS)
				{
					VM.StopReading();
					await System.Threading.Tasks.Task.Delay(100);
					fanPicker.Focus();
				}
				else
				{
					fanPicker.FocusAndroidVersion?.Invoke();
				}
				return;
			}
			else
			if(VM.CurrentDevice.IsOffMode)
			{
				await DisplayAlert(string.Empty, Strings.deviceIsOff, Strings.Close);
			}
			else
			if(VM.CurrentDevice.IsSleepMode)
			{
				await DisplayAlert(string.Empty, Strings.deviceInSleepMode, Strings.Close);
			}
			else
			if(VM.CurrentDevice.IsManualMode)
			{
				await DisplayAlert(string.Empty, Strings.deviceInManualMode, Strings.Close);
			}
		}



		public async void btnMode_Clicked(object sender, System.EventArgs e)
		{
			// Mode opens with no device-state check, unlike the temperature and fan buttons.
			if(Device.RuntimePlatform == Device.iOS)
			{
				VM.StopReading();
				await System.Threading.Tasks.Task.Delay(100);
				modePicker.Focus();
			}
			else
			{
				modePicker.FocusAndroidVersion?.Invoke();
			}
		}
	}
}
