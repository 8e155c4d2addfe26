namespace RenneDex.Strings {
    internal partial class AppResources {

        internal static string Registration_LastNameLabel {
            get {
                return ResourceManager.GetString("Registration_LastNameLabel", resourceCulture);
            }
        }
        
        internal static string Registration_NextButton {
            get {
                return ResourceManager.GetString("Registration_NextButton", resourceCulture);
            }
        }
        
        internal static string Registration_PhoneLabel {
            get {
                return ResourceManager.GetString("Registration_PhoneLabel", resourceCulture);
            }
        }
        
        internal static string Registration_SelectLocation {
            get {
                return ResourceManager.GetString("Registration_SelectLocation", resourceCulture);
            }
        }
        
        internal static string Registration_SelectLocation_Explanation {
            get {
                return ResourceManager.GetString("Registration_SelectLocation_Explanation", resourceCulture);
            }
        }
        
        internal static string Registration_ConfirmPasswordLabel {
            get {
                return ResourceManager.GetString("Registration_ConfirmPasswordLabel", resourceCulture);
            }
        }
        
        internal static string Registration_CreatePasswordLabel {
            get {
                return ResourceManager.GetString("Registration_CreatePasswordLabel", resourceCulture);
            }
        }
        
        internal static string Registration_Welcome_Activate {
            get {
                return ResourceManager.GetString("Registration_Welcome_Activate", resourceCulture);
            }
        }
        
        internal static string Registration_Welcome2_Label {
            get {
                return ResourceManager.GetString("Registration_Welcome2_Label", resourceCulture);
            }
        }
        
        internal static string Registration_Welcome3_Label {
            get {
                return ResourceManager.GetString("Registration_Welcome3_Label", resourceCulture);
            }
        }
        
        internal static string Registration_Welcome_LogIn {
            get {
                return ResourceManager.GetString("Registration_Welcome_LogIn", resourceCulture);
            }
        }
        
        internal static string DOB_Confirming {
            get {
                return ResourceManager.GetString("DOB_Confirming", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorLookupFailedMessage {
            get {
                return ResourceManager.GetString("DOB_ErrorLookupFailedMessage", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorLookupFailedOK {
            get {
                return ResourceManager.GetString("DOB_ErrorLookupFailedOK", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorLookupFailedTitle {
            get {
                return ResourceManager.GetString("DOB_ErrorLookupFailedTitle", resourceCulture);
            }
        }
        
        internal static string Registration_DOBLabel {
            get {
                return ResourceManager.GetString("Registration_DOBLabel", resourceCulture);
            }
        }
        
        internal static string Registration_EmailMatchError_Message {
            get {
                return ResourceManager.GetString("Registration_EmailMatchError_Message", resourceCulture);
            }
        }
        
        internal static string Registration_EmailFormatError_Message {
            get {
                return ResourceManager.GetString("Registration_EmailFormatError_Message", resourceCulture);
            }
        }
        
        internal static string Registration_EmailError_Ok {
            get {
                return ResourceManager.GetString("Registration_EmailError_Ok", resourceCulture);
            }
        }
        
        internal static string Registration_EmailError_Title {
            get {
                return ResourceManager.GetString("Registration_EmailError_Title", resourceCulture);
            }
        }
        
        internal static string Registration_NameError_Msg {
            get {
                return ResourceManager.GetString("Registration_NameError_Msg", resourceCulture);
            }
        }
        
        internal static string Registration_NameError_OK {
            get {
                return ResourceManager.GetString("Registration_NameError_OK", resourceCulture);
            }
        }
        
        internal static string Registration_NameError_Title {
            get {
                return ResourceManager.GetString("Registration_NameError_Title", resourceCulture);
            }
        }
        
        internal static string HelpTitle {
            get {
                return ResourceManager.GetString("HelpTitle", resourceCulture);
            }
        }
        
        internal static string Help_WelcomeMsg {
            get {
                return ResourceManager.GetString("Help_WelcomeMsg", resourceCulture);
            }
        }
        
        internal static string Help_WelcomeOk {
            get {
                return ResourceManager.GetString("Help_WelcomeOk", resourceCulture);
            }
        }
        
        internal static string TandC_Updated_Message {
            get {
                return ResourceManager.GetString("TandC_Updated_Message", resourceCulture);
            }
        }
        
        internal static string TandC_Updated_OK {
            get {
                return ResourceManager.GetString("TandC_Updated_OK", resourceCulture);
            }
        }
        
        internal static string TandC_Updated_Title {
            get {
                return ResourceManager.GetString("TandC_Updated_Title", resourceCulture);
            }
        }
        
        internal static string TandC_Intro_Updated {
            get {
                return ResourceManager.GetString("TandC_Intro_Updated", resourceCulture);
            }
        }
        
        internal static string TandC_Help_Back {
            get {
                return ResourceManager.GetString("TandC_Help_Back", resourceCulture);
            }
        }
        
        internal static string TandC_Help_Message {
            get {
                return ResourceManager.GetString("TandC_Help_Message", resourceCulture);
            }
        }
        
        internal static string TandC_Help_Title {
            get {
                return ResourceManager.GetString("TandC_Help_Title", resourceCulture);
            }
        }
        
        internal static string FLEP_Intro {
            get {
                return ResourceManager.GetString("FLEP_Intro", resourceCulture);
            }
        }
        
        internal static string FLEP_Next {
            get {
                return ResourceManager.GetString("FLEP_Next", resourceCulture);
            }
        }
        
        internal static string Help_Reg_Gender {
            get {
                return ResourceManager.GetString("Help_Reg_Gender", resourceCulture);
            }
        }
        
        internal static string Help_Reg_Name {
            get {
                return ResourceManager.GetString("Help_Reg_Name", resourceCulture);
            }
        }
        
        internal static string Help_Reg_Referral {
            get {
                return ResourceManager.GetString("Help_Reg_Referral", resourceCulture);
            }
        }
        
        internal static string CompanyCode_Confirming {
            get {
                return ResourceManager.GetString("CompanyCode_Confirming", resourceCulture);
            }
        }
        
        internal static string ZipCode_Confirming {
            get {
                return ResourceManager.GetString("ZipCode_Confirming", resourceCulture);
            }
        }
        
        internal static string Registration_ChooseCompanyLabel {
            get {
                return ResourceManager.GetString("Registration_ChooseCompanyLabel", resourceCulture);
            }
        }
        
        internal static string Registration_ZipCodeLabel {
            get {
                return ResourceManager.GetString("Registration_ZipCodeLabel", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorDataMessage {
            get {
                return ResourceManager.GetString("DOB_ErrorDataMessage", resourceCulture);
            }
        }
        
        internal static string CreatePassword_MeErrorMessage {
            get {
                return ResourceManager.GetString("CreatePassword_MeErrorMessage", resourceCulture);
            }
        }
        
        internal static string CreatePassword_MeErrorOK {
            get {
                return ResourceManager.GetString("CreatePassword_MeErrorOK", resourceCulture);
            }
        }
        
        internal static string CreatePassword_MeErrorTitle {
            get {
                return ResourceManager.GetString("CreatePassword_MeErrorTitle", resourceCulture);
            }
        }
        
        internal static string Registration_ShowPassword {
            get {
                return ResourceManager.GetString("Registration_ShowPassword", resourceCulture);
            }
        }
        
        internal static string Registration_HidePassword {
            get {
                return ResourceManager.GetString("Registration_HidePassword", resourceCulture);
            }
        }
        
        internal static string Registration_CongratsLabel {
            get {
                return ResourceManager.GetString("Registration_CongratsLabel", resourceCulture);
            }
        }
        
        internal static string Registration_CongratsText {
            get {
                return ResourceManager.GetString("Registration_CongratsText", resourceCulture);
            }
        }
        
        internal static string Registration_CongratsTextNoCompany {
            get {
                return ResourceManager.GetString("Registration_CongratsTextNoCompany", resourceCulture);
            }
        }
        
        internal static string Registration_CongratsNext {
            get {
                return ResourceManager.GetString("Registration_CongratsNext", resourceCulture);
            }
        }
        
        internal static string Registration_CongratsEnd {
            get {
                return ResourceManager.GetString("Registration_CongratsEnd", resourceCulture);
            }
        }
        
        internal static string Registration_NameInstructions {
            get {
                return ResourceManager.GetString("Registration_NameInstructions", resourceCulture);
            }
        }
        
        internal static string Registration_DOBInstructions {
            get {
                return ResourceManager.GetString("Registration_DOBInstructions", resourceCulture);
            }
        }
        
        internal static string Registration_InformationCorrectQuestion {
            get {
                return ResourceManager.GetString("Registration_InformationCorrectQuestion", resourceCulture);
            }
        }
        
        internal static string Registration_YesButton {
            get {
                return ResourceManager.GetString("Registration_YesButton", resourceCulture);
            }
        }
        
        internal static string Registration_NoButton {
            get {
                return ResourceManager.GetString("Registration_NoButton", resourceCulture);
            }
        }
        
        internal static string Registration_ZipCode_Explanation {
            get {
                return ResourceManager.GetString("Registration_ZipCode_Explanation", resourceCulture);
            }
        }
        
        internal static string Registration_GenderText {
            get {
                return ResourceManager.GetString("Registration_GenderText", resourceCulture);
            }
        }
        
        internal static string Registration_Verifying {
            get {
                return ResourceManager.GetString("Registration_Verifying", resourceCulture);
            }
        }
        
        internal static string Registration_Email_Explanation {
            get {
                return ResourceManager.GetString("Registration_Email_Explanation", resourceCulture);
            }
        }
        
        internal static string Registration_FLEPEmail {
            get {
                return ResourceManager.GetString("Registration_FLEPEmail", resourceCulture);
            }
        }
        
        internal static string Registration_FLEP_Explanation {
            get {
                return ResourceManager.GetString("Registration_FLEP_Explanation", resourceCulture);
            }
        }
        
        internal static string Registration_ReferralLabel {
            get {
                return ResourceManager.GetString("Registration_ReferralLabel", resourceCulture);
            }
        }
        
        internal static string Registration_EthnicityLabel {
            get {
                return ResourceManager.GetString("Registration_EthnicityLabel", resourceCulture);
            }
        }
        
        internal static string Registration_EthnicityPlaceholder_iOS {
            get {
                return ResourceManager.GetString("Registration_EthnicityPlaceholder_iOS", resourceCulture);
            }
        }
        
        internal static string Registration_EthnicityPlaceholder_Android {
            get {
                return ResourceManager.GetString("Registration_EthnicityPlaceholder_Android", resourceCulture);
            }
        }
        
        internal static string Registration_Password_Explanation {
            get {
                return ResourceManager.GetString("Registration_Password_Explanation", resourceCulture);
            }
        }
        
        internal static string Generic_PleaseWait {
            get {
                return ResourceManager.GetString("Generic_PleaseWait", resourceCulture);
            }
        }
        
        internal static string Registration_FinalCongratsLabel {
            get {
                return ResourceManager.GetString("Registration_FinalCongratsLabel", resourceCulture);
            }
        }
        
        internal static string Registration_FinalCongratsText {
            get {
                return ResourceManager.GetString("Registration_FinalCongratsText", resourceCulture);
            }
        }
        
        internal static string Registration_FinalCongrats_NextButton {
            get {
                return ResourceManager.GetString("Registration_FinalCongrats_NextButton", resourceCulture);
            }
        }
        
        internal static string Registration_Password_Match {
            get {
                return ResourceManager.GetString("Registration_Password_Match", resourceCulture);
            }
        }
        
        internal static string Registration_Password_Min {
            get {
                return ResourceManager.GetString("Registration_Password_Min", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Oops {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Oops", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Explanation_1 {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Explanation_1", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Explanation_2 {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Explanation_2", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Title {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Title", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Explanation {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Explanation", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_ContactSupport {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_ContactSupport", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_TryAgain {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_TryAgain", resourceCulture);
            }
        }
        
        internal static string Registration_BranelinSupport_Ok {
            get {
                return ResourceManager.GetString("Registration_BranelinSupport_Ok", resourceCulture);
            }
        }
        
        internal static string Registration_Gender_Title {
            get {
                return ResourceManager.GetString("Registration_Gender_Title", resourceCulture);
            }
        }
        
        internal static string Support_InAppSubject {
            get {
                return ResourceManager.GetString("Support_InAppSubject", resourceCulture);
            }
        }
        
        internal static string Support_InAppBody {
            get {
                return ResourceManager.GetString("Support_InAppBody", resourceCulture);
            }
        }
        
        internal static string Registration_FirstName_Placeholder {
            get {
                return ResourceManager.GetString("Registration_FirstName_Placeholder", resourceCulture);
            }
        }
        
        internal static string Registration_LastName_Placeholder {
            get {
                return ResourceManager.GetString("Registration_LastName_Placeholder", resourceCulture);
            }
        }
        
        internal static string Registration_Password_Placeholder {
            get {
                return ResourceManager.GetString("Registration_Password_Placeholder", resourceCulture);
            }
        }
        
        internal static string Registration_ZipCode_Placeholder {
            get {
                return ResourceManager.GetString("Registration_ZipCode_Placeholder", resourceCulture);
            }
        }
        
        internal static string Registration_PickerScroll_Placeholder {
            get {
                return ResourceManager.GetString("Registration_PickerScroll_Placeholder", resourceCulture);
            }
        }
        
        internal static string Login_EmailFormatError_Message {
            get {
                return ResourceManager.GetString("Login_EmailFormatError_Message", resourceCulture);
            }
        }
        
        internal static string Login_EmailError_Ok {
            get {
                return ResourceManager.GetString("Login_EmailError_Ok", resourceCulture);
            }
        }
        
        internal static string Login_EmailError_Title {
            get {
                return ResourceManager.GetString("Login_EmailError_Title", resourceCulture);
            }
        }
        
        internal static string Registration_NotEligible_ReEnter {
            get {
                return ResourceManager.GetString("Registration_NotEligible_ReEnter", resourceCulture);
            }
        }
        
        internal static string Registration_NotEligible_Ok {
            get {
                return ResourceManager.GetString("Registration_NotEligible_Ok", resourceCulture);
            }
        }
        
        internal static string Registration_NotEligible_BackupTitle {
            get {
                return ResourceManager.GetString("Registration_NotEligible_BackupTitle", resourceCulture);
            }
        }
        
        internal static string Registration_NotEligible_BackupBody {
            get {
                return ResourceManager.GetString("Registration_NotEligible_BackupBody", resourceCulture);
            }
        }
        
        internal static string SitToStand_Entry_Title {
            get {
                return ResourceManager.GetString("SitToStand_Entry_Title", resourceCulture);
            }
        }
        
        internal static string SitToStand_Entry_Instructions {
            get {
                return ResourceManager.GetString("SitToStand_Entry_Instructions", resourceCulture);
            }
        }
        
        internal static string SitToStand_Entry_Instructions_Error {
            get {
                return ResourceManager.GetString("SitToStand_Entry_Instructions_Error", resourceCulture);
            }
        }
        
        internal static string SitToStand_Entry_Error {
            get {
                return ResourceManager.GetString("SitToStand_Entry_Error", resourceCulture);
            }
        }
        
        internal static string SitToStand_Entry_Continue {
            get {
                return ResourceManager.GetString("SitToStand_Entry_Continue", resourceCulture);
            }
        }
        
        internal static string SitToStand_Verify_Instructions {
            get {
                return ResourceManager.GetString("SitToStand_Verify_Instructions", resourceCulture);
            }
        }
        
        internal static string SitToStand_Verify_YourEntry {
            get {
                return ResourceManager.GetString("SitToStand_Verify_YourEntry", resourceCulture);
            }
        }
        
        internal static string SitToStand_Verify_AreYouSure {
            get {
                return ResourceManager.GetString("SitToStand_Verify_AreYouSure", resourceCulture);
            }
        }
        
        internal static string SitToStand_Verify_Yes {
            get {
                return ResourceManager.GetString("SitToStand_Verify_Yes", resourceCulture);
            }
        }
        
        internal static string SitToStand_Verify_No {
            get {
                return ResourceManager.GetString("SitToStand_Verify_No", resourceCulture);
            }
        }
        
        internal static string SitToStand_Unable {
            get {
                return ResourceManager.GetString("SitToStand_Unable", resourceCulture);
            }
        }
        
        internal static string SitToStand_UnableNo {
            get {
                return ResourceManager.GetString("SitToStand_UnableNo", resourceCulture);
            }
        }
        
        internal static string SitToStand_UnableYes {
            get {
                return ResourceManager.GetString("SitToStand_UnableYes", resourceCulture);
            }
        }
        
        internal static string SitToStandWarning {
            get {
                return ResourceManager.GetString("SitToStandWarning", resourceCulture);
            }
        }
        
        internal static string RecommendBranelinQuestion {
            get {
                return ResourceManager.GetString("RecommendBranelinQuestion", resourceCulture);
            }
        }
        
        internal static string NpsRating_Next {
            get {
                return ResourceManager.GetString("NpsRating_Next", resourceCulture);
            }
        }
        
        internal static string Nps_SliderMaxNumber {
            get {
                return ResourceManager.GetString("Nps_SliderMaxNumber", resourceCulture);
            }
        }
        
        internal static string Nps_SliderMinNumber {
            get {
                return ResourceManager.GetString("Nps_SliderMinNumber", resourceCulture);
            }
        }
        
        internal static string Improvement_HowToImprove {
            get {
                return ResourceManager.GetString("Improvement_HowToImprove", resourceCulture);
            }
        }
        
        internal static string Improvements_FeedbackPlaceholder {
            get {
                return ResourceManager.GetString("Improvements_FeedbackPlaceholder", resourceCulture);
            }
        }
        
        internal static string ReviewThanks_Next {
            get {
                return ResourceManager.GetString("ReviewThanks_Next", resourceCulture);
            }
        }
        
        internal static string ReviewThanks_Thanks {
            get {
                return ResourceManager.GetString("ReviewThanks_Thanks", resourceCulture);
            }
        }
        
        internal static string Nps_Skip {
            get {
                return ResourceManager.GetString("Nps_Skip", resourceCulture);
            }
        }
        
        internal static string FeedbackThanks_Thanks {
            get {
                return ResourceManager.GetString("FeedbackThanks_Thanks", resourceCulture);
            }
        }
        
        internal static string FeedbackThanks_Next {
            get {
                return ResourceManager.GetString("FeedbackThanks_Next", resourceCulture);
            }
        }
        
        internal static string Improvement_Next {
            get {
                return ResourceManager.GetString("Improvement_Next", resourceCulture);
            }
        }
        
        internal static string Nps_SliderMaxText {
            get {
                return ResourceManager.GetString("Nps_SliderMaxText", resourceCulture);
            }
        }
        
        internal static string Nps_SliderMinText {
            get {
                return ResourceManager.GetString("Nps_SliderMinText", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13 {
            get {
                return ResourceManager.GetString("STEADI_Q13", resourceCulture);
            }
        }
        
        internal static string STEADI_Why13 {
            get {
                return ResourceManager.GetString("STEADI_Why13", resourceCulture);
            }
        }
        
        internal static string STEADI_Why13b {
            get {
                return ResourceManager.GetString("STEADI_Why13b", resourceCulture);
            }
        }
        
        internal static string STEADI_Why13c {
            get {
                return ResourceManager.GetString("STEADI_Why13c", resourceCulture);
            }
        }
        
        internal static string STEADI_Why14 {
            get {
                return ResourceManager.GetString("STEADI_Why14", resourceCulture);
            }
        }
        
        internal static string STEADI_Why15 {
            get {
                return ResourceManager.GetString("STEADI_Why15", resourceCulture);
            }
        }
        
        internal static string STEADI_DONTHAVE {
            get {
                return ResourceManager.GetString("STEADI_DONTHAVE", resourceCulture);
            }
        }
        
        internal static string STEADI_NOTSURE {
            get {
                return ResourceManager.GetString("STEADI_NOTSURE", resourceCulture);
            }
        }
        
        internal static string PDEF_ClarifyFall {
            get {
                return ResourceManager.GetString("PDEF_ClarifyFall", resourceCulture);
            }
        }
        
        internal static string PDEF_ClarifyFall_DidNotFall {
            get {
                return ResourceManager.GetString("PDEF_ClarifyFall_DidNotFall", resourceCulture);
            }
        }
        
        internal static string PDEF_ClarifyFall_Injured {
            get {
                return ResourceManager.GetString("PDEF_ClarifyFall_Injured", resourceCulture);
            }
        }
        
        internal static string PDEF_ClarifyFall_NotInjured {
            get {
                return ResourceManager.GetString("PDEF_ClarifyFall_NotInjured", resourceCulture);
            }
        }
        
        internal static string PDEF_FallMedical {
            get {
                return ResourceManager.GetString("PDEF_FallMedical", resourceCulture);
            }
        }
        
        internal static string PDEF_FallMedical_Yes {
            get {
                return ResourceManager.GetString("PDEF_FallMedical_Yes", resourceCulture);
            }
        }
        
        internal static string PDEF_FallMedical_No {
            get {
                return ResourceManager.GetString("PDEF_FallMedical_No", resourceCulture);
            }
        }
        
        internal static string PDEF_WhyItMatters {
            get {
                return ResourceManager.GetString("PDEF_WhyItMatters", resourceCulture);
            }
        }
        
        internal static string Why_SeeDoctorAfterFall {
            get {
                return ResourceManager.GetString("Why_SeeDoctorAfterFall", resourceCulture);
            }
        }
        
        internal static string Why_Ok {
            get {
                return ResourceManager.GetString("Why_Ok", resourceCulture);
            }
        }
        
        internal static string AppCompat_NoPlayTitle {
            get {
                return ResourceManager.GetString("AppCompat_NoPlayTitle", resourceCulture);
            }
        }
        
        internal static string AppCompat_NoPlayMessage {
            get {
                return ResourceManager.GetString("AppCompat_NoPlayMessage", resourceCulture);
            }
        }
        
        internal static string STEADIPlus_FollowupQs {
            get {
                return ResourceManager.GetString("STEADIPlus_FollowupQs", resourceCulture);
            }
        }
        
        internal static string Match_GamePrompt {
            get {
                return ResourceManager.GetString("Match_GamePrompt", resourceCulture);
            }
        }
        
        internal static string Match_Score {
            get {
                return ResourceManager.GetString("Match_Score", resourceCulture);
            }
        }
        
        internal static string PostExercise_BlurbMatch {
            get {
                return ResourceManager.GetString("PostExercise_BlurbMatch", resourceCulture);
            }
        }
        
        internal static string PostExercise_BlurbMatch_Plural {
            get {
                return ResourceManager.GetString("PostExercise_BlurbMatch_Plural", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_WellDone {
            get {
                return ResourceManager.GetString("ExerciseComplete_WellDone", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_YourScore {
            get {
                return ResourceManager.GetString("ExerciseComplete_YourScore", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_NextExercise {
            get {
                return ResourceManager.GetString("ExerciseComplete_NextExercise", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_Next {
            get {
                return ResourceManager.GetString("ExerciseComplete_Next", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_LifetimeScore {
            get {
                return ResourceManager.GetString("ExerciseComplete_LifetimeScore", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Hint_Day1_1 {
            get {
                return ResourceManager.GetString("OnBoarding_Hint_Day1_1", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Hint_Day1_2 {
            get {
                return ResourceManager.GetString("OnBoarding_Hint_Day1_2", resourceCulture);
            }
        }
        
        internal static string GamesListView_HeaderText {
            get {
                return ResourceManager.GetString("GamesListView_HeaderText", resourceCulture);
            }
        }
        
        internal static string ScrollForMore {
            get {
                return ResourceManager.GetString("ScrollForMore", resourceCulture);
            }
        }
        
        internal static string GamePicker_HighScore {
            get {
                return ResourceManager.GetString("GamePicker_HighScore", resourceCulture);
            }
        }
        
        internal static string GamePicker_NewTitle {
            get {
                return ResourceManager.GetString("GamePicker_NewTitle", resourceCulture);
            }
        }
        
        internal static string GamePicker_LockedTitle {
            get {
                return ResourceManager.GetString("GamePicker_LockedTitle", resourceCulture);
            }
        }
        
        internal static string Sg_shape_pentagon {
            get {
                return ResourceManager.GetString("Sg_shape_pentagon", resourceCulture);
            }
        }
        
        internal static string Modal_Ok {
            get {
                return ResourceManager.GetString("Modal_Ok", resourceCulture);
            }
        }
        
        internal static string Category_LockedInfo {
            get {
                return ResourceManager.GetString("Category_LockedInfo", resourceCulture);
            }
        }
        
        internal static string Category_NoFavorites {
            get {
                return ResourceManager.GetString("Category_NoFavorites", resourceCulture);
            }
        }
        
        internal static string Game_LockedInfo {
            get {
                return ResourceManager.GetString("Game_LockedInfo", resourceCulture);
            }
        }
        
        internal static string Category_ModalTitle {
            get {
                return ResourceManager.GetString("Category_ModalTitle", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Hint_Day2_1 {
            get {
                return ResourceManager.GetString("OnBoarding_Hint_Day2_1", resourceCulture);
            }
        }
        
        internal static string Category_Instructions {
            get {
                return ResourceManager.GetString("Category_Instructions", resourceCulture);
            }
        }
        
        internal static string Category_MyFavorites {
            get {
                return ResourceManager.GetString("Category_MyFavorites", resourceCulture);
            }
        }
        
        internal static string GamesListView_HeaderText_Singular {
            get {
                return ResourceManager.GetString("GamesListView_HeaderText_Singular", resourceCulture);
            }
        }
        
        internal static string Registration_Submit {
            get {
                return ResourceManager.GetString("Registration_Submit", resourceCulture);
            }
        }
        
        internal static string Registration_CompanyCode_Greeting {
            get {
                return ResourceManager.GetString("Registration_CompanyCode_Greeting", resourceCulture);
            }
        }
        
        internal static string GoodMorning {
            get {
                return ResourceManager.GetString("GoodMorning", resourceCulture);
            }
        }
        
        internal static string GoodAfternoon {
            get {
                return ResourceManager.GetString("GoodAfternoon", resourceCulture);
            }
        }
        
        internal static string GoodEvening {
            get {
                return ResourceManager.GetString("GoodEvening", resourceCulture);
            }
        }
        
        internal static string Registration_CompanyCode_Instructions {
            get {
                return ResourceManager.GetString("Registration_CompanyCode_Instructions", resourceCulture);
            }
        }
        
        internal static string Registration_CompanyCode_None {
            get {
                return ResourceManager.GetString("Registration_CompanyCode_None", resourceCulture);
            }
        }
        
        internal static string SimpleMessage_Next {
            get {
                return ResourceManager.GetString("SimpleMessage_Next", resourceCulture);
            }
        }
        
        internal static string ExerciseFeedback_Thanks {
            get {
                return ResourceManager.GetString("ExerciseFeedback_Thanks", resourceCulture);
            }
        }
        
        internal static string ExerciseFeedback_Title {
            get {
                return ResourceManager.GetString("ExerciseFeedback_Title", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnShape {
            get {
                return ResourceManager.GetString("Shapes_PayAttnShape", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnColor {
            get {
                return ResourceManager.GetString("Shapes_PayAttnColor", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnAnimal {
            get {
                return ResourceManager.GetString("Shapes_PayAttnAnimal", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnLegs {
            get {
                return ResourceManager.GetString("Shapes_PayAttnLegs", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnWhere {
            get {
                return ResourceManager.GetString("Shapes_PayAttnWhere", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnSeason {
            get {
                return ResourceManager.GetString("Shapes_PayAttnSeason", resourceCulture);
            }
        }
        
        internal static string Shapes_PayAttnWith {
            get {
                return ResourceManager.GetString("Shapes_PayAttnWith", resourceCulture);
            }
        }
        
        internal static string Category_UnlockCondition {
            get {
                return ResourceManager.GetString("Category_UnlockCondition", resourceCulture);
            }
        }
        
        internal static string Blurb_DefaultNext {
            get {
                return ResourceManager.GetString("Blurb_DefaultNext", resourceCulture);
            }
        }
        
        internal static string Checkin_Ok {
            get {
                return ResourceManager.GetString("Checkin_Ok", resourceCulture);
            }
        }
        
        internal static string Checkin_NotToday {
            get {
                return ResourceManager.GetString("Checkin_NotToday", resourceCulture);
            }
        }
        
        internal static string ProgressPopup_Detail {
            get {
                return ResourceManager.GetString("ProgressPopup_Detail", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TitleStart {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TitleStart", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TitleComplete {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TitleComplete", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TaskHeaderStart {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TaskHeaderStart", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TrainingTaskTitle {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TrainingTaskTitle", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TrainingTaskDescription {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TrainingTaskDescription", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_PersonalizationTitle {
            get {
                return ResourceManager.GetString("NewUserIntroHome_PersonalizationTitle", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_PersonalizationDescription {
            get {
                return ResourceManager.GetString("NewUserIntroHome_PersonalizationDescription", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_Continue {
            get {
                return ResourceManager.GetString("NewUserIntroHome_Continue", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_Skip {
            get {
                return ResourceManager.GetString("NewUserIntroHome_Skip", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_OptionalTasksSubHeader {
            get {
                return ResourceManager.GetString("NewUserIntroHome_OptionalTasksSubHeader", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_OptionalTasksDescription {
            get {
                return ResourceManager.GetString("NewUserIntroHome_OptionalTasksDescription", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_SetReminderTime {
            get {
                return ResourceManager.GetString("NewUserIntroHome_SetReminderTime", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_HealthQuestions {
            get {
                return ResourceManager.GetString("NewUserIntroHome_HealthQuestions", resourceCulture);
            }
        }
    }
}
