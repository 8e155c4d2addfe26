/*
 * Shows the user's savings goal ratio as one of three options and sends the chosen one to the
 * goals API. The ratio is read from local user details when one is stored; otherwise it is fetched
 * from the server. A server ratio other than 67, 50 or 33 percent falls back to
 * fixBalanceCommitment, which works out a choice from recurring savings, recurring income and a
 * seven-day forecast. SaveButtonTapped uploads, waits for the result and rolls the local ratio
 * back on failure, while simpleCommitmentChange uploads without waiting. Both store the ratio
 * locally first and send it to the server as a fraction of 100.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.StoreReview;
using RenneDex.Utilities;
using Xamarin.Essentials;

namespace RenneDex.ViewModels.Menu
{
    public class BalanceCommitmentViewModel : BaseMenuViewModel
    {
                public BalanceCommitmentViewModel()
        {
            ShowSaveButton = true;

            SaveCommand = new Command(SaveButtonTapped);

            // Listening to its own PropertyChanged keeps ShowSaveButton in step with the three
            // option flags.
            this.PropertyChanged += OnSelectedTypeChanged;
        }

        void OnSelectedTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the three option flags matter here. Save is shown while any one of them is on
            // and hidden when all three are off.
            if (e.PropertyName.Equals("FastTrackSelected") || e.PropertyName.Equals("KeepItSteadySelected") || e.PropertyName.Equals("TakeItEasySelected")) 
            {
                ShowSaveButton = FastTrackSelected || KeepItSteadySelected || TakeItEasySelected;
            }
        }

        public async Task GetUserBalanceCommitment()
        {
            var goalRatio = UserDetailsHandler.GetUserGoalRatio();

            // A stored ratio of zero counts as none, and the server is asked instead.
            if (!goalRatio.Equals(default(double)) && goalRatio != 0.0f)
            {
                // The ratio is truncated to an int and matched exactly, so each flag is set true
                // only for its own value. Any other stored ratio sets all three false.
                int goalRatioVal = (int)goalRatio;
                const int fastGoalRatio = 67;
                const int mediumGoalRatio = 50;
                const int slowGoalRatio = 33;
                FastTrackSelected = goalRatioVal == fastGoalRatio ? true : false;
                KeepItSteadySelected = goalRatioVal == mediumGoalRatio ? true : false;
                TakeItEasySelected = goalRatioVal == slowGoalRatio ? true : false;
            }
            else
            {
                var userGoalResponse = await API.APIServices.GetUserGoals(UserDetailsHandler.UserPK);
                if (userGoalResponse != null)
                {
                    double saving_ratio, spending_ratio;
                    
                    spending_ratio = userGoalResponse.spending_goal_per_week_ratio;
                    // The server sends the savings ratio as a fraction, which is scaled to percent
                    // and floored before matching; for example, 0.5 becomes 50.
                    saving_ratio = Math.Floor((userGoalResponse.savings_goal_per_week_ratio)*100);

                    // A matched ratio is also stored locally, so the next load takes the local
                    // path without calling the server.
                    switch (saving_ratio)
                    {
                    case 67:
                        FastTrackSelected = true;
                        UserDetailsHandler.SetUserGoalRatio((int)saving_ratio);
                        break;
                    case 50:
                        KeepItSteadySelected = true;
                        UserDetailsHandler.SetUserGoalRatio((int)saving_ratio);
                        break;
                    case 33:
                        TakeItEasySelected = true;
                        UserDetailsHandler.SetUserGoalRatio((int)saving_ratio);
                        break;
                    default:
                        fixBalanceCommitment(); // in case there isn't ratio data fix with savings brief
                        break;
                    }
                      
                }
                else
                    await UserDialogs.ShowErrorAlert("Problem fetching user goals! Please try again later");
                
            }
        }

        /// <summary>
        /// Chooses a commitment when the server has no matching ratio. If there are no recurring
        /// savings, no recurring income, or CurrentIncome is below forecast deposits minus forecast
        /// expenses for the next seven days, it pushes the options as they stand through
        /// simpleCommitmentChange. Otherwise it takes the ratio from
        /// BalanceCommitmentMath.getSavingsRatio(), turns on the matching option and pushes that. A
        /// ratio other than 67, 50 or 33 changes and sends nothing.
        /// </summary>
        private async void fixBalanceCommitment(){
            double saving_ratio;
            int numberOfRecurringSavings = await DatabaseHelper.SavingsDatabase.GetRecurringSavingsCount();
            int numberOfRecurringIncome = await DatabaseHelper.IncomeDatabase.GetRecurringIncomeCount();
            bool canAffordToSave = CurrentIncome >= (ForecastViewModel.GetTotalRecurringForecastDepositsInMilliunits(DateTime.UtcNow, DateTime.UtcNow.AddDays(7)) - ForecastViewModel.GetTotalRecurringForecastExpensesInMilliunits(DateTime.UtcNow, DateTime.UtcNow.AddDays(7)));

            if(numberOfRecurringSavings == 0 || (numberOfRecurringIncome == 0 && numberOfRecurringSavings != 0)  || !canAffordToSave)
                simpleCommitmentChange();
            else
            {
                saving_ratio = BalanceCommitmentMath.getSavingsRatio();
                switch (saving_ratio)
                {
                case 67:
                    FastTrackSelected = true;
                    simpleCommitmentChange();
                    break;
                case 50:
                    KeepItSteadySelected = true;
                    simpleCommitmentChange();
                    break;
                case 33:
                    TakeItEasySelected = true;
                    simpleCommitmentChange();
                    break;
                }
            }
        }

        /// <summary>
        /// Needs a connection. Offline, it only shows the no-internet alert and stores nothing.
        /// </summary>
        public override async void SaveButtonTapped()
        {
            if (API.APIServices.IsInternetConnected())
            {

                // Kept so the local ratio can be restored if the server does not accept the
                // update.
                var previousGoalRatio = UserDetailsHandler.GetUserGoalRatio();
                if (FastTrackSelected)
                {
                           UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.FASTTRACK));
                }
                else if (KeepItSteadySelected)
                {
                        UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.KEEPITSTEADY));
                }
                else if (TakeItEasySelected)
                {
                           UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.TAKEITEASY));
                }
                else
                {
                        //No match- No change
                    await App.Current.MainPage.Navigation.PopAsync();
                    return;
                }
                // The stored percent is sent as a fraction, so 50 becomes 0.5. The record id comes
                // from GetUserGoalID.
                var commitment = new API.Models.Commitment()
                    {
                        user_id = UserDetailsHandler.UserPK,
                        id = UserDetailsHandler.GetUserGoalID(),
                        balance_commitment = (float)(UserDetailsHandler.GetUserGoalRatio() / 100.0)
                    };
                var response = await API.APIServices.UpdateUserGoals(commitment);

                // A null response counts as failure: the local ratio goes back to its earlier
                // value and the page stays open.
                if (response != null)
                {
                    CleanUp();
                    await App.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    UserDetailsHandler.SetUserGoalRatio((int)previousGoalRatio);
                    await UserDialogs.ShowErrorAlert("Problem in saving your balance commitment! Please try again later");
                }
            }
            else
            {
                await UserDialogs.ShowNoInternetAlert();
            }
        }

        /// <summary>
        /// Uses the same mapping and payload as SaveButtonTapped, but it does not wait for the
        /// upload, rolls nothing back and does not navigate. With no option on, it does nothing.
        /// </summary>
        void simpleCommitmentChange()
        {
            if (API.APIServices.IsInternetConnected())
            {

                if (FastTrackSelected)
                {
                    UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.FASTTRACK));
                }
                else if (KeepItSteadySelected)
                {
                    UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.KEEPITSTEADY));
                }
                else if (TakeItEasySelected)
                {
                    UserDetailsHandler.SetUserGoalRatio(Convert.ToInt32(API.Models.BalanceCommitment.TAKEITEASY));
                }
                else
                {
                    //No match- No change
                    return;
                }
                var commitment = new API.Models.Commitment()
                {
                    user_id = UserDetailsHandler.UserPK,
                    id = UserDetailsHandler.GetUserGoalID(),
                    balance_commitment = (float)(UserDetailsHandler.GetUserGoalRatio() / 100.0)
                };
                // The upload runs without being awaited, and its result is not checked.
                _ = API.APIServices.UpdateUserGoals(commitment);
            }
            else
            {
                 // When offline, the alert is shown without being awaited and nothing is stored.
                 App.Current.MainPage.DisplayAlert("No Internet connection", "Branelin9 requires internet to save your balance commitment.", "OK");
            }
        }
    }
}
