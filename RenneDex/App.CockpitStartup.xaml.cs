using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

using RenneDex.AppTracking;
using RenneDex.AppTracking.AppCenter;

using RenneDex.Views;
using RenneDex.Models;
using RenneDex.Services;
using AppTrackingBase = RenneDex.AppTracking.AppTracking;
using Xamarin.CommunityToolkit.UI.Views;
using RenneDex.ViewModels;
using Xamarin.Forms.Internals;

[assembly: XamlCompilation (XamlCompilationOptions.Compile)]
namespace RenneDex {
    public partial class App : Application {

		public static AppTrackingBase AppTrackingInstance;

        public App ()
        {
            Xamarin.Forms.Internals.Log.Listeners.Add (new CockpitLogListener ());
            InitializeComponent();

            DevExpress.XamarinForms.Charts.Initializer.Init();
            DevExpress.XamarinForms.Editors.Initializer.Init();

            AppThemeProvider.Init();

            Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            SetStyleResources ();

            Device.SetFlags(new[] { "Button_Experimental", "CheckBox_Experimental"
                , "Shell_UWP_Search_Clear_Behavior_Experimental"
                , "Picker_iOS14_Experimental", "Shell_Pan_Gestures_Experimental" });
            bool isColdStart = Xamarin.Essentials.Preferences.Get(UserPrefrenceKeys.IsColdStart, true);
            var mainViewModel = AppContainer.Resolve<MainPageViewModel>();
            bool isLoggedIn = mainViewModel.IsUserLoggedIn();
            if (Downloader.IsInternetAvailable == false)
            {
                MainPage = new ConnectivityPage();
            }
            else
            {
                MainPage = new LaunchingScreen(true, isColdStart, false);
            }

            AppTrackingInstance = new AppTrackingBase(new AppCenterBootstrapper("<APP_CENTER_SECRET>"));

            NetCoreServer.SetTrackingService(AppTrackingInstance);
            NetCoreServer01.SetTrackingService(AppTrackingInstance);
            NetCoreServer02.SetTrackingService(AppTrackingInstance);
            NetCoreServer04.SetTrackingService(AppTrackingInstance);
            NetCoreServer04.SetTrackingServiceForApiCall(AppTrackingInstance);
            SolutionDB.SetTrackingService(AppTrackingInstance);
            SolutionDB01.SetTrackingService(AppTrackingInstance);
            SolutionDB02.SetTrackingService(AppTrackingInstance);
            SolutionDB04.SetTrackingService(AppTrackingInstance);
            MessagingCenter.Subscribe<object, TransactionServiceLoginEvent>(this, EventNames.SERVICE_EVENT, HandleServiceEvent);

            if (Device.RuntimePlatform == Device.iOS)
                On<Xamarin.Forms.PlatformConfiguration.Android>().SetWindowSoftInputModeAdjust(
                    WindowSoftInputModeAdjust.Resize);

            AppSettingsPage._ = new AccessControlService().RegisterVersionService();
            ActionPopup1.Instance = ActionPopup.Instance;
        }

        void HandleServiceEvent(object sender, TransactionServiceLoginEvent obj)
        {
			AppTrackingInstance.Event(TrackingConstants.AccessControl.SessionForceLogout,
									  TrackingConstants.ButtonClicked.AlertMessage
#if BRANELIN_INTERNAL
									  + ":" + obj.ErrorStatus?.Message
									  + ":" + obj.ErrorStatus?.Name
									  + ":" + obj.ErrorStatus?.Title
									  + ":" + obj.ErrorStatus?.ResultCode
#endif
									  );
            Application.Current.Dispatcher.BeginInvokeOnMainThread(new Action(AccessControlService.ForceLogout));
        }

		#region Styling
		void SetStyleResources ()
        {
            ControlTemplate checkedControlTemplate = new ControlTemplate {
                Template = new DataTemplate(() => 
                {
                    var checkbox = new Frame {
                        BorderColor = (Color)Current.Resources["onboarding_gray_bg"],
                        BackgroundColor = (Color)Current.Resources["onboarding_gray_bg"],

                        HasShadow = false,
                        Padding = 10
                    };

                    VisualStateManager.SetVisualStateGroups(checkbox, new VisualStateGroupList { 
                        new VisualStateGroup {
                            Name = "CheckedStates",
                            States = {
                                new VisualState {
                                    Name = "Checked",
                                    Setters ={
                                        new Setter {
                                            Property = VisualElement.BackgroundColorProperty, 
                                            Value = (Color)Current.Resources["branelin_green_6"]
                                        },
                                        new Setter { 
                                            TargetName = "check", 
                                            Property = Xamarin.Forms.VisualElement.OpacityProperty, 
                                            Value = 1d 
                                        }
                                    }
                                },
                                new VisualState {
                                    Name = "Unchecked",
                                    Setters ={
                                        new Setter { 
                                            Property = VisualElement.BackgroundColorProperty,
                                            Value = (Color)Current.Resources["onboarding_gray_bg"]
                                        },
                                        new Setter { 
                                            TargetName = "check", 
                                            Property = Xamarin.Forms.VisualElement.OpacityProperty, 
                                            Value = 0d 
                                        }
                                    }
                                }
                            }
                        }
                    });

                    var checkboxLayout = new Grid {
                        WidthRequest = 30,
                        HeightRequest = 30,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var outerLayout = new Ellipse
                    {
                        Stroke = new BrushTypeConverter().ConvertFromInvariantString("Black") as Brush,
                        Fill = new BrushTypeConverter().ConvertFromInvariantString("White") as Brush,
                        WidthRequest = 24,
                        HeightRequest = 24,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    checkboxLayout.Children.Add(outerLayout);
                    var check = new Ellipse {
                        StyleId = "check",
                        Fill = (Brush)Current.Resources["branelin_green"],
                        WidthRequest = 22,
                        HeightRequest = 22,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var nameScope = new NameScope();
                    NameScope.SetNameScope(checkbox, nameScope);
                    ((INameScope)nameScope).RegisterName("check", check);
                    checkboxLayout.Children.Add(check);
                    var loayout = new Grid()
                    {
                        Children =
                        {
                            checkboxLayout
                        }
                    };
                    loayout.Children.Add (new ContentPresenter {
                        Margin = new Thickness (40, 0, 20, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    });
                    checkbox.Content = loayout;
                    return checkbox;
                })
            };
        }
		#endregion Styling

        public class CockpitLogListener : Xamarin.Forms.Internals.LogListener 
        {
			public override void Warning(string category, string message) 
            {
                System.Diagnostics.Debug.WriteLine(category + ":" + message);
            }

            public void Error(string category, string message) 
            {
                System.Diagnostics.Debug.WriteLine(category + ":" + message);
            }
        }
    }
    public class BtnDTConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Button) {
                return (value as Button).HeightRequest;
            }
            return null;

        }

        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
