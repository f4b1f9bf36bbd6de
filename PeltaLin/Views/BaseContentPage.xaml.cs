/*
 * Base page for Xamarin.Forms screens that embeds caller-supplied content in a shared template,
 * applies iOS top padding and phone safe-area settings, and auto-wires a Prism view model. Setting
 * ContentLayout fires OnContentChanged, which moves the view into cvContent. Lifecycle events and
 * the hardware back press are forwarded to the bound view model.
 */
using System;
using System.CodeDom.Compiler;
using PeltaLin.Resources;
using System.Linq;
using PeltaLin.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Thickness = Xamarin.Forms.Thickness;
using iOS = Xamarin.Forms.PlatformConfiguration.iOS;
using SafeAreaPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace PeltaLin.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseContentPage : ContentPage
	{
		public static readonly BindableProperty ContentLayoutProperty = BindableProperty.Create(
			nameof(ContentLayout),
			typeof(View), typeof(BaseContentPage), propertyChanged: OnContentChanged, defaultBindingMode: BindingMode.OneWay);


		public BaseContentPage()
		{
			InitializeComponent();

			// The virtual property is read from the base constructor, so an override runs before
			// the derived constructor body and must not rely on fields that body sets.
			rightButtonLayout.IsVisible = HasRightIconButton;

			if (Device.RuntimePlatform == Device.iOS)
				Padding = new Thickness(0, 25, 0, 0);

			if (Device.Idiom == TargetIdiom.Phone)
			{
				// If MainPage is null, the lifted comparison is false, so no safe area is applied;
				// a height of 812 turns it on.
				var isTallPage = Application.Current.MainPage?.Height > 811;

				if (isTallPage)
				{
					SafeAreaPage.SetUseSafeArea(On<iOS>(), true);
				}
			}

			ViewModelLocator.SetAutowireViewModel(this, true);

			NavigationPage.SetHasNavigationBar(this, false);

			BackgroundColor = Color.White;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			var handler = BindingContext as IViewActionsHandler;
			handler?.OnAppearing();

			// Index 0 is the stack root and -1 means the page is absent; both hide the back
			// button.
			backButtonLayout.IsVisible = Navigation.NavigationStack.ToList().IndexOf(this) > 0;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			var handler = BindingContext as IViewActionsHandler;
			handler?.OnDisappearing();
		}

		protected override bool OnBackButtonPressed()
		{
			// BindingContext must be a BaseViewModel here.
			var handler = ((BaseViewModel)BindingContext);
			handler.BackCommand.Execute(null);
			return false; 
		}

		public void UpdateText()
		{
			lblBackTitle.Text = Strings.back;
		}

		public virtual bool HasRightIconButton => false;

		public View ContentLayout
		{
			get => GetValue(ContentLayoutProperty) as View;
			set => SetValue(ContentLayoutProperty, value);
		}

		private static void OnContentChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var baseContenPage = (BaseContentPage)bindable;

			if (baseContenPage != null)
			{
				// A value that is not a View becomes null and clears cvContent.
				var view = newvalue as View;
				baseContenPage.cvContent.Content = view;
			}
		}


	}
}
