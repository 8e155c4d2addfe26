namespace RenneDex.Strings {
    internal partial class AppResources {
        
        internal static string AccountDeleteConfirmed_CloseButton {
            get {
                return ResourceManager.GetString("AccountDeleteConfirmed_CloseButton", resourceCulture);
            }
        }
        
        internal static string AccountDeleteConfirmed_Text {
            get {
                return ResourceManager.GetString("AccountDeleteConfirmed_Text", resourceCulture);
            }
        }
        
        internal static string AccountDeleteConfirmed_Title {
            get {
                return ResourceManager.GetString("AccountDeleteConfirmed_Title", resourceCulture);
            }
        }
        
        internal static string AccountDelete_ConfirmPlaceholder {
            get {
                return ResourceManager.GetString("AccountDelete_ConfirmPlaceholder", resourceCulture);
            }
        }
        
        internal static string AccountDelete_ConfirmText {
            get {
                return ResourceManager.GetString("AccountDelete_ConfirmText", resourceCulture);
            }
        }
        
        internal static string AccountDelete_DeleteButton {
            get {
                return ResourceManager.GetString("AccountDelete_DeleteButton", resourceCulture);
            }
        }
        
        internal static string AccountDelete_GoBackButton {
            get {
                return ResourceManager.GetString("AccountDelete_GoBackButton", resourceCulture);
            }
        }
        
        internal static string AccountDelete_KeyWord {
            get {
                return ResourceManager.GetString("AccountDelete_KeyWord", resourceCulture);
            }
        }
        
        internal static string AccountDelete_Text {
            get {
                return ResourceManager.GetString("AccountDelete_Text", resourceCulture);
            }
        }
        
        internal static string AccountDelete_Title {
            get {
                return ResourceManager.GetString("AccountDelete_Title", resourceCulture);
            }
        }
        
        internal static string AgreementLinks_PleaseReviewLabel {
            get {
                return ResourceManager.GetString("AgreementLinks_PleaseReviewLabel", resourceCulture);
            }
        }
        
        internal static string Balance {
            get {
                return ResourceManager.GetString("Balance", resourceCulture);
            }
        }
        
        internal static string BalanceAssessment {
            get {
                return ResourceManager.GetString("BalanceAssessment", resourceCulture);
            }
        }
        
        internal static string BalanceAssessment_Intro_Body {
            get {
                return ResourceManager.GetString("BalanceAssessment_Intro_Body", resourceCulture);
            }
        }
        
        internal static string BalanceAssessment_Intro_Header {
            get {
                return ResourceManager.GetString("BalanceAssessment_Intro_Header", resourceCulture);
            }
        }
        
        internal static string BalanceAssessment_MobilityInfoCaption {
            get {
                return ResourceManager.GetString("BalanceAssessment_MobilityInfoCaption", resourceCulture);
            }
        }
        
        internal static string BalanceCommitment_FastTrackDescription {
            get {
                return ResourceManager.GetString("BalanceCommitment_FastTrackDescription", resourceCulture);
            }
        }
        
        internal static string BalanceCommitment_KeepItSteadyDescription {
            get {
                return ResourceManager.GetString("BalanceCommitment_KeepItSteadyDescription", resourceCulture);
            }
        }
        
        internal static string BalanceCommitment_TakeItEasyDescription {
            get {
                return ResourceManager.GetString("BalanceCommitment_TakeItEasyDescription", resourceCulture);
            }
        }
        
        internal static string BalanceCommitmentsIntro_Description_1 {
            get {
                return ResourceManager.GetString("BalanceCommitmentsIntro_Description_1", resourceCulture);
            }
        }
        
        internal static string BalanceCommitmentsIntro_Description_2 {
            get {
                return ResourceManager.GetString("BalanceCommitmentsIntro_Description_2", resourceCulture);
            }
        }
        
        internal static string BalanceCommitmentsIntro_Title {
            get {
                return ResourceManager.GetString("BalanceCommitmentsIntro_Title", resourceCulture);
            }
        }
        
        internal static string Balance_Reminders_Toggle_Title {
            get {
                return ResourceManager.GetString("Balance_Reminders_Toggle_Title", resourceCulture);
            }
        }
        
        internal static string Begin {
            get {
                return ResourceManager.GetString("Begin", resourceCulture);
            }
        }
        
        internal static string Bladder {
            get {
                return ResourceManager.GetString("Bladder", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_Intro_Body {
            get {
                return ResourceManager.GetString("BladderAssessment_Intro_Body", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_Intro_Header {
            get {
                return ResourceManager.GetString("BladderAssessment_Intro_Header", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_Outro_Body {
            get {
                return ResourceManager.GetString("BladderAssessment_Outro_Body", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_Outro_Header {
            get {
                return ResourceManager.GetString("BladderAssessment_Outro_Header", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_ProgressText1 {
            get {
                return ResourceManager.GetString("BladderAssessment_ProgressText1", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_ProgressText2 {
            get {
                return ResourceManager.GetString("BladderAssessment_ProgressText2", resourceCulture);
            }
        }
        
        internal static string BladderCommitment_FastTrackDescription {
            get {
                return ResourceManager.GetString("BladderCommitment_FastTrackDescription", resourceCulture);
            }
        }
        
        internal static string BladderCommitment_KeepItSteadyDescription {
            get {
                return ResourceManager.GetString("BladderCommitment_KeepItSteadyDescription", resourceCulture);
            }
        }
        
        internal static string BladderCommitment_TakeItEasyDescription {
            get {
                return ResourceManager.GetString("BladderCommitment_TakeItEasyDescription", resourceCulture);
            }
        }
        
        internal static string BladderTraining_CommitmentStreakExplanation_Multiple {
            get {
                return ResourceManager.GetString("BladderTraining_CommitmentStreakExplanation_Multiple", resourceCulture);
            }
        }
        
        internal static string BladderTraining_CommitmentStreakExplanation_Single {
            get {
                return ResourceManager.GetString("BladderTraining_CommitmentStreakExplanation_Single", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_AllCoursesComplete {
            get {
                return ResourceManager.GetString("Bladder_Education_AllCoursesComplete", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_Courses {
            get {
                return ResourceManager.GetString("Bladder_Education_Courses", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_Description {
            get {
                return ResourceManager.GetString("Bladder_Education_Description", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_ExploreTips {
            get {
                return ResourceManager.GetString("Bladder_Education_ExploreTips", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_InProgress {
            get {
                return ResourceManager.GetString("Bladder_Education_InProgress", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_Next {
            get {
                return ResourceManager.GetString("Bladder_Education_Next", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_QuickTip {
            get {
                return ResourceManager.GetString("Bladder_Education_QuickTip", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_QuickTips {
            get {
                return ResourceManager.GetString("Bladder_Education_QuickTips", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_Quiz_Title {
            get {
                return ResourceManager.GetString("Bladder_Education_Quiz_Title", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_ViewCompleted {
            get {
                return ResourceManager.GetString("Bladder_Education_ViewCompleted", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_YouDidIt {
            get {
                return ResourceManager.GetString("Bladder_Education_YouDidIt", resourceCulture);
            }
        }
        
        internal static string Bladder_FollowUpAssessment {
            get {
                return ResourceManager.GetString("Bladder_FollowUpAssessment", resourceCulture);
            }
        }
        
        internal static string Bladder_InitialAssessment {
            get {
                return ResourceManager.GetString("Bladder_InitialAssessment", resourceCulture);
            }
        }
        
        internal static string Bladder_PelvicTraining {
            get {
                return ResourceManager.GetString("Bladder_PelvicTraining", resourceCulture);
            }
        }
        
        internal static string BranelinButton_GetStarted {
            get {
                return ResourceManager.GetString("BranelinButton_GetStarted", resourceCulture);
            }
        }
        
        internal static string CommitmentLevel_FastTrack {
            get {
                return ResourceManager.GetString("CommitmentLevel_FastTrack", resourceCulture);
            }
        }
        
        internal static string CommitmentLevel_KeepItSteady {
            get {
                return ResourceManager.GetString("CommitmentLevel_KeepItSteady", resourceCulture);
            }
        }
        
        internal static string CommitmentLevel_TakeItEasy {
            get {
                return ResourceManager.GetString("CommitmentLevel_TakeItEasy", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_OverAcheiving_Text_1 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_OverAcheiving_Text_1", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_OverAcheiving_Text_2 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_OverAcheiving_Text_2", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_OverAcheiving_Text_3 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_OverAcheiving_Text_3", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_Title {
            get {
                return ResourceManager.GetString("CommitmentUpdate_Title", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_UnderAcheiving_Text_1 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_UnderAcheiving_Text_1", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_UnderAcheiving_Text_2 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_UnderAcheiving_Text_2", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_UnderAcheiving_Text_3 {
            get {
                return ResourceManager.GetString("CommitmentUpdate_UnderAcheiving_Text_3", resourceCulture);
            }
        }
        
        internal static string CommitmentUpdate_Week {
            get {
                return ResourceManager.GetString("CommitmentUpdate_Week", resourceCulture);
            }
        }
        
        internal static string Commitment_Directions {
            get {
                return ResourceManager.GetString("Commitment_Directions", resourceCulture);
            }
        }
        
        internal static string Commitment_Heading {
            get {
                return ResourceManager.GetString("Commitment_Heading", resourceCulture);
            }
        }
        
        internal static string Commitment_InfoText {
            get {
                return ResourceManager.GetString("Commitment_InfoText", resourceCulture);
            }
        }
        
        internal static string Commitment_Recommended {
            get {
                return ResourceManager.GetString("Commitment_Recommended", resourceCulture);
            }
        }
        
        internal static string Commitment_Title {
            get {
                return ResourceManager.GetString("Commitment_Title", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        internal static string Day1Complete_Body {
            get {
                return ResourceManager.GetString("Day1Complete_Body", resourceCulture);
            }
        }
        
        internal static string Day1Complete_DoneForToday {
            get {
                return ResourceManager.GetString("Day1Complete_DoneForToday", resourceCulture);
            }
        }
        
        internal static string Day1Complete_FullSession {
            get {
                return ResourceManager.GetString("Day1Complete_FullSession", resourceCulture);
            }
        }
        
        internal static string Day1Complete_Header {
            get {
                return ResourceManager.GetString("Day1Complete_Header", resourceCulture);
            }
        }
        
        internal static string Day1DoneForTheDay_Body {
            get {
                return ResourceManager.GetString("Day1DoneForTheDay_Body", resourceCulture);
            }
        }
        
        internal static string Day1DoneForTheDay_Header {
            get {
                return ResourceManager.GetString("Day1DoneForTheDay_Header", resourceCulture);
            }
        }
        
        internal static string Day1DoneForTheDay_Header_NoName {
            get {
                return ResourceManager.GetString("Day1DoneForTheDay_Header_NoName", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_Complete_Body {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_Complete_Body", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_Complete_Header {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_Complete_Header", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_Continue {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_Continue", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_Incomplete_Body {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_Incomplete_Body", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_Incomplete_Header {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_Incomplete_Header", resourceCulture);
            }
        }
        
        internal static string Day1IntroPostExercise_TryAgain_TryAgain {
            get {
                return ResourceManager.GetString("Day1IntroPostExercise_TryAgain_TryAgain", resourceCulture);
            }
        }
        
        internal static string Day1IntroSetReminder_Ok {
            get {
                return ResourceManager.GetString("Day1IntroSetReminder_Ok", resourceCulture);
            }
        }
        
        internal static string Day1IntroSetReminder_Prompt {
            get {
                return ResourceManager.GetString("Day1IntroSetReminder_Prompt", resourceCulture);
            }
        }
        
        internal static string Day_Hint {
            get {
                return ResourceManager.GetString("Day_Hint", resourceCulture);
            }
        }
        
        internal static string DeleteMe_ErrorBtn {
            get {
                return ResourceManager.GetString("DeleteMe_ErrorBtn", resourceCulture);
            }
        }
        
        internal static string DeleteMe_ErrorMsg {
            get {
                return ResourceManager.GetString("DeleteMe_ErrorMsg", resourceCulture);
            }
        }
        
        internal static string DeleteMe_ErrorTitle {
            get {
                return ResourceManager.GetString("DeleteMe_ErrorTitle", resourceCulture);
            }
        }
        
        internal static string Education {
            get {
                return ResourceManager.GetString("Education", resourceCulture);
            }
        }
        
        internal static string Error_InputBlank {
            get {
                return ResourceManager.GetString("Error_InputBlank", resourceCulture);
            }
        }
        
        internal static string Error_LooksWrong {
            get {
                return ResourceManager.GetString("Error_LooksWrong", resourceCulture);
            }
        }
        
        internal static string ExerciseFeedback_Next {
            get {
                return ResourceManager.GetString("ExerciseFeedback_Next", resourceCulture);
            }
        }
        
        internal static string ExerciseFeedback_SelectItems {
            get {
                return ResourceManager.GetString("ExerciseFeedback_SelectItems", resourceCulture);
            }
        }
        
        internal static string ExerciseFeedback_Skip {
            get {
                return ResourceManager.GetString("ExerciseFeedback_Skip", resourceCulture);
            }
        }
        
        internal static string ExercisePreview_InstructionsTitle {
            get {
                return ResourceManager.GetString("ExercisePreview_InstructionsTitle", resourceCulture);
            }
        }
        
        internal static string ExercisePreview_WhyTitle {
            get {
                return ResourceManager.GetString("ExercisePreview_WhyTitle", resourceCulture);
            }
        }
        
        internal static string FallDefinition {
            get {
                return ResourceManager.GetString("FallDefinition", resourceCulture);
            }
        }
        
        internal static string FeatureHighlights_Done {
            get {
                return ResourceManager.GetString("FeatureHighlights_Done", resourceCulture);
            }
        }
        
        internal static string FeatureHighlights_Next {
            get {
                return ResourceManager.GetString("FeatureHighlights_Next", resourceCulture);
            }
        }
        
        internal static string FeatureHighlights_Title {
            get {
                return ResourceManager.GetString("FeatureHighlights_Title", resourceCulture);
            }
        }
        
        internal static string GamePicker_DifficultyTitle {
            get {
                return ResourceManager.GetString("GamePicker_DifficultyTitle", resourceCulture);
            }
        }
        
        internal static string GamePicker_HighScoreTitle {
            get {
                return ResourceManager.GetString("GamePicker_HighScoreTitle", resourceCulture);
            }
        }
        
        internal static string HomeScreen_CommitmentStreakExplanation_Multiple {
            get {
                return ResourceManager.GetString("HomeScreen_CommitmentStreakExplanation_Multiple", resourceCulture);
            }
        }
        
        internal static string HomeScreen_CommitmentStreakExplanation_Single {
            get {
                return ResourceManager.GetString("HomeScreen_CommitmentStreakExplanation_Single", resourceCulture);
            }
        }
        
        internal static string HomeScreen_EditLink {
            get {
                return ResourceManager.GetString("HomeScreen_EditLink", resourceCulture);
            }
        }
        
        internal static string HomeScreen_HowItWorks {
            get {
                return ResourceManager.GetString("HomeScreen_HowItWorks", resourceCulture);
            }
        }
        
        internal static string HomeScreen_LearnMoreDefaultHeader {
            get {
                return ResourceManager.GetString("HomeScreen_LearnMoreDefaultHeader", resourceCulture);
            }
        }
        
        internal static string HomeScreen_LearnMoreDefaultText {
            get {
                return ResourceManager.GetString("HomeScreen_LearnMoreDefaultText", resourceCulture);
            }
        }
        
        internal static string HomeScreen_MyCommitments {
            get {
                return ResourceManager.GetString("HomeScreen_MyCommitments", resourceCulture);
            }
        }
        
        internal static string HomeScreen_ResumeSession2 {
            get {
                return ResourceManager.GetString("HomeScreen_ResumeSession2", resourceCulture);
            }
        }
        
        internal static string HomeScreen_SecondSessionDefault {
            get {
                return ResourceManager.GetString("HomeScreen_SecondSessionDefault", resourceCulture);
            }
        }
        
        internal static string HomeScreen_SecondSessionDirect {
            get {
                return ResourceManager.GetString("HomeScreen_SecondSessionDirect", resourceCulture);
            }
        }
        
        internal static string HomeScreen_TryAFullSession {
            get {
                return ResourceManager.GetString("HomeScreen_TryAFullSession", resourceCulture);
            }
        }
        
        internal static string HomeScreen_WeekLabel_Plural {
            get {
                return ResourceManager.GetString("HomeScreen_WeekLabel_Plural", resourceCulture);
            }
        }
        
        internal static string HomeScreen_WeekLabel_Single {
            get {
                return ResourceManager.GetString("HomeScreen_WeekLabel_Single", resourceCulture);
            }
        }
        
        internal static string HomeSimple_ComeBack {
            get {
                return ResourceManager.GetString("HomeSimple_ComeBack", resourceCulture);
            }
        }
        
        internal static string HomeSimple_LetsStart {
            get {
                return ResourceManager.GetString("HomeSimple_LetsStart", resourceCulture);
            }
        }
        
        internal static string HomeSimple_Name {
            get {
                return ResourceManager.GetString("HomeSimple_Name", resourceCulture);
            }
        }
        
        internal static string HomeSimple_Welcome {
            get {
                return ResourceManager.GetString("HomeSimple_Welcome", resourceCulture);
            }
        }
        
        internal static string HomeStandard_Resume {
            get {
                return ResourceManager.GetString("HomeStandard_Resume", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page1_Body {
            get {
                return ResourceManager.GetString("HowItWorks_Page1_Body", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page1_Button {
            get {
                return ResourceManager.GetString("HowItWorks_Page1_Button", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page1_Header {
            get {
                return ResourceManager.GetString("HowItWorks_Page1_Header", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page2_Body {
            get {
                return ResourceManager.GetString("HowItWorks_Page2_Body", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page2_Button {
            get {
                return ResourceManager.GetString("HowItWorks_Page2_Button", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page2_Header {
            get {
                return ResourceManager.GetString("HowItWorks_Page2_Header", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page3_Body {
            get {
                return ResourceManager.GetString("HowItWorks_Page3_Body", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page3_Button {
            get {
                return ResourceManager.GetString("HowItWorks_Page3_Button", resourceCulture);
            }
        }
        
        internal static string HowItWorks_Page3_Header {
            get {
                return ResourceManager.GetString("HowItWorks_Page3_Header", resourceCulture);
            }
        }
        
        internal static string HowItWorks_ProgressText1 {
            get {
                return ResourceManager.GetString("HowItWorks_ProgressText1", resourceCulture);
            }
        }
        
        internal static string HowItWorks_ProgressText2 {
            get {
                return ResourceManager.GetString("HowItWorks_ProgressText2", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_BalanceAssessment_Subheader {
            get {
                return ResourceManager.GetString("IntroToBranelin_BalanceAssessment_Subheader", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_BalanceAssessment_Title {
            get {
                return ResourceManager.GetString("IntroToBranelin_BalanceAssessment_Title", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_HowItWorks_Subheader {
            get {
                return ResourceManager.GetString("IntroToBranelin_HowItWorks_Subheader", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_HowItWorks_Title {
            get {
                return ResourceManager.GetString("IntroToBranelin_HowItWorks_Title", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_HowItWorks_Video {
            get {
                return ResourceManager.GetString("IntroToBranelin_HowItWorks_Video", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_PageTitle {
            get {
                return ResourceManager.GetString("IntroToBranelin_PageTitle", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_PracticeRound_Subheader {
            get {
                return ResourceManager.GetString("IntroToBranelin_PracticeRound_Subheader", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_PracticeRound_Title {
            get {
                return ResourceManager.GetString("IntroToBranelin_PracticeRound_Title", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_Start {
            get {
                return ResourceManager.GetString("IntroToBranelin_Start", resourceCulture);
            }
        }
        
        internal static string IntroToBranelin_Title {
            get {
                return ResourceManager.GetString("IntroToBranelin_Title", resourceCulture);
            }
        }
        
        internal static string JhSupport_Alternative {
            get {
                return ResourceManager.GetString("JhSupport_Alternative", resourceCulture);
            }
        }
        
        internal static string JhSupport_ErrorTitle {
            get {
                return ResourceManager.GetString("JhSupport_ErrorTitle", resourceCulture);
            }
        }
        
        internal static string JhSupport_NoMatch {
            get {
                return ResourceManager.GetString("JhSupport_NoMatch", resourceCulture);
            }
        }
        
        internal static string JhSupport_TryAgain {
            get {
                return ResourceManager.GetString("JhSupport_TryAgain", resourceCulture);
            }
        }
        
        internal static string Launchpad_BalanceMessage {
            get {
                return ResourceManager.GetString("Launchpad_BalanceMessage", resourceCulture);
            }
        }
        
        internal static string Launchpad_BalanceTitle {
            get {
                return ResourceManager.GetString("Launchpad_BalanceTitle", resourceCulture);
            }
        }
        
        internal static string Launchpad_BladderMessage {
            get {
                return ResourceManager.GetString("Launchpad_BladderMessage", resourceCulture);
            }
        }
        
        internal static string Launchpad_BladderTitle {
            get {
                return ResourceManager.GetString("Launchpad_BladderTitle", resourceCulture);
            }
        }
        
        internal static string Launchpad_Welcome {
            get {
                return ResourceManager.GetString("Launchpad_Welcome", resourceCulture);
            }
        }
        
        internal static string LearnMore {
            get {
                return ResourceManager.GetString("LearnMore", resourceCulture);
            }
        }
        
        internal static string LoadingScreenText {
            get {
                return ResourceManager.GetString("LoadingScreenText", resourceCulture);
            }
        }
        
        internal static string LoginView_ErrorAPIBody {
            get {
                return ResourceManager.GetString("LoginView_ErrorAPIBody", resourceCulture);
            }
        }
        
        internal static string LoginView_ErrorAPITitle {
            get {
                return ResourceManager.GetString("LoginView_ErrorAPITitle", resourceCulture);
            }
        }
        
        internal static string LoginView_Password_Placeholder {
            get {
                return ResourceManager.GetString("LoginView_Password_Placeholder", resourceCulture);
            }
        }
        
        internal static string MainMenu_BalanceSettings {
            get {
                return ResourceManager.GetString("MainMenu_BalanceSettings", resourceCulture);
            }
        }
        
        internal static string MainMenu_Profile {
            get {
                return ResourceManager.GetString("MainMenu_Profile", resourceCulture);
            }
        }
        
        internal static string Modal_SaveChanges_Message {
            get {
                return ResourceManager.GetString("Modal_SaveChanges_Message", resourceCulture);
            }
        }
        
        internal static string Modal_SaveChanges_Title {
            get {
                return ResourceManager.GetString("Modal_SaveChanges_Title", resourceCulture);
            }
        }
        
        internal static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        internal static string Month_Hint {
            get {
                return ResourceManager.GetString("Month_Hint", resourceCulture);
            }
        }
        
        internal static string MultiDay_NoButton {
            get {
                return ResourceManager.GetString("MultiDay_NoButton", resourceCulture);
            }
        }
        
        internal static string MultiDay_YesButton {
            get {
                return ResourceManager.GetString("MultiDay_YesButton", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_PersonalizationTime {
            get {
                return ResourceManager.GetString("NewUserIntroHome_PersonalizationTime", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TaskHeaderComplete {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TaskHeaderComplete", resourceCulture);
            }
        }
        
        internal static string NewUserIntroHome_TrainingTaskTime {
            get {
                return ResourceManager.GetString("NewUserIntroHome_TrainingTaskTime", resourceCulture);
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoInternet_AtStartup {
            get {
                return ResourceManager.GetString("NoInternet_AtStartup", resourceCulture);
            }
        }
        
        internal static string NoInternet_AtStartup_CTA {
            get {
                return ResourceManager.GetString("NoInternet_AtStartup_CTA", resourceCulture);
            }
        }
        
        internal static string NoInternet_DuringSave {
            get {
                return ResourceManager.GetString("NoInternet_DuringSave", resourceCulture);
            }
        }
        
        internal static string NoInternet_DuringSave_CTA {
            get {
                return ResourceManager.GetString("NoInternet_DuringSave_CTA", resourceCulture);
            }
        }
        
        internal static string NoInternet_DuringSave_CTA2 {
            get {
                return ResourceManager.GetString("NoInternet_DuringSave_CTA2", resourceCulture);
            }
        }
        
        internal static string NoInternet_TitleBarText {
            get {
                return ResourceManager.GetString("NoInternet_TitleBarText", resourceCulture);
            }
        }
        
        internal static string NoInternet_Waiting {
            get {
                return ResourceManager.GetString("NoInternet_Waiting", resourceCulture);
            }
        }
        
        internal static string NoInternet_Waiting_2 {
            get {
                return ResourceManager.GetString("NoInternet_Waiting_2", resourceCulture);
            }
        }
        
        internal static string NoInternet_Waiting_CTA {
            get {
                return ResourceManager.GetString("NoInternet_Waiting_CTA", resourceCulture);
            }
        }
        
        internal static string Notifications_TitleBarText {
            get {
                return ResourceManager.GetString("Notifications_TitleBarText", resourceCulture);
            }
        }
        
        internal static string OddManOut_Csv {
            get {
                return ResourceManager.GetString("OddManOut_Csv", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Light {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Light", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Light_Expanded {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Light_Expanded", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Low {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Low", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Low_Expanded {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Low_Expanded", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Moderate {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Moderate", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Moderate_Expanded {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Moderate_Expanded", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Title {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Title", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Vigorous {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Vigorous", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Mobility_Vigorous_Expanded {
            get {
                return ResourceManager.GetString("OnBoarding_Mobility_Vigorous_Expanded", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGamePreview_ContinueButton {
            get {
                return ResourceManager.GetString("Onboarding_BrainGamePreview_ContinueButton", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGamePreview_Header {
            get {
                return ResourceManager.GetString("Onboarding_BrainGamePreview_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGamePreview_Instruction_MatchingPairs {
            get {
                return ResourceManager.GetString("Onboarding_BrainGamePreview_Instruction_MatchingPairs", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGamePreview_Instruction_Math {
            get {
                return ResourceManager.GetString("Onboarding_BrainGamePreview_Instruction_Math", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGamePreview_Instruction_OddManOut {
            get {
                return ResourceManager.GetString("Onboarding_BrainGamePreview_Instruction_OddManOut", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGame_Header {
            get {
                return ResourceManager.GetString("Onboarding_BrainGame_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGame_Math {
            get {
                return ResourceManager.GetString("Onboarding_BrainGame_Math", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGame_Memory {
            get {
                return ResourceManager.GetString("Onboarding_BrainGame_Memory", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGame_SubHeader {
            get {
                return ResourceManager.GetString("Onboarding_BrainGame_SubHeader", resourceCulture);
            }
        }
        
        internal static string Onboarding_BrainGame_Words {
            get {
                return ResourceManager.GetString("Onboarding_BrainGame_Words", resourceCulture);
            }
        }
        
        internal static string Onboarding_DualTaskPreview_InstructionHeader {
            get {
                return ResourceManager.GetString("Onboarding_DualTaskPreview_InstructionHeader", resourceCulture);
            }
        }
        
        internal static string Onboarding_ExercisePreview_ContinueButton {
            get {
                return ResourceManager.GetString("Onboarding_ExercisePreview_ContinueButton", resourceCulture);
            }
        }
        
        internal static string Onboarding_ExercisePreview_Header {
            get {
                return ResourceManager.GetString("Onboarding_ExercisePreview_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_Exercise_Header {
            get {
                return ResourceManager.GetString("Onboarding_Exercise_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_Exercise_Moving {
            get {
                return ResourceManager.GetString("Onboarding_Exercise_Moving", resourceCulture);
            }
        }
        
        internal static string Onboarding_Exercise_Seated {
            get {
                return ResourceManager.GetString("Onboarding_Exercise_Seated", resourceCulture);
            }
        }
        
        internal static string Onboarding_Exercise_Standing {
            get {
                return ResourceManager.GetString("Onboarding_Exercise_Standing", resourceCulture);
            }
        }
        
        internal static string Onboarding_Exercise_SubHeader {
            get {
                return ResourceManager.GetString("Onboarding_Exercise_SubHeader", resourceCulture);
            }
        }
        
        internal static string PDEF_Title {
            get {
                return ResourceManager.GetString("PDEF_Title", resourceCulture);
            }
        }
        
        internal static string PainPicker_Instructions {
            get {
                return ResourceManager.GetString("PainPicker_Instructions", resourceCulture);
            }
        }
        
        internal static string PainPicker_OkButton {
            get {
                return ResourceManager.GetString("PainPicker_OkButton", resourceCulture);
            }
        }
        
        internal static string PainPicker_ThankYouBottomText {
            get {
                return ResourceManager.GetString("PainPicker_ThankYouBottomText", resourceCulture);
            }
        }
        
        internal static string PainPicker_ThankYouTitle {
            get {
                return ResourceManager.GetString("PainPicker_ThankYouTitle", resourceCulture);
            }
        }
        
        internal static string PainPicker_ThankYouTopText {
            get {
                return ResourceManager.GetString("PainPicker_ThankYouTopText", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Ankles {
            get {
                return ResourceManager.GetString("PainPicker_UI_Ankles", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Back {
            get {
                return ResourceManager.GetString("PainPicker_UI_Back", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Feet {
            get {
                return ResourceManager.GetString("PainPicker_UI_Feet", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Hips {
            get {
                return ResourceManager.GetString("PainPicker_UI_Hips", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Knee {
            get {
                return ResourceManager.GetString("PainPicker_UI_Knee", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftAnkle {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftAnkle", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftFoot {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftFoot", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftHip {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftHip", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftKnee {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftKnee", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftLowerLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftLowerLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LeftUpperLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_LeftUpperLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Legs {
            get {
                return ResourceManager.GetString("PainPicker_UI_Legs", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LowerBack {
            get {
                return ResourceManager.GetString("PainPicker_UI_LowerBack", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_LowerLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_LowerLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_Other {
            get {
                return ResourceManager.GetString("PainPicker_UI_Other", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightAnkle {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightAnkle", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightFoot {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightFoot", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightHip {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightHip", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightKnee {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightKnee", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightLowerLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightLowerLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_RightUpperLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_RightUpperLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_UpperBack {
            get {
                return ResourceManager.GetString("PainPicker_UI_UpperBack", resourceCulture);
            }
        }
        
        internal static string PainPicker_UI_UpperLeg {
            get {
                return ResourceManager.GetString("PainPicker_UI_UpperLeg", resourceCulture);
            }
        }
        
        internal static string PrivacyPolicyUrl {
            get {
                return ResourceManager.GetString("PrivacyPolicyUrl", resourceCulture);
            }
        }
        
        internal static string PrivacyPolicyUrl_nz {
            get {
                return ResourceManager.GetString("PrivacyPolicyUrl_nz", resourceCulture);
            }
        }
        
        internal static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        
        internal static string ProgressScreen_FirstSession {
            get {
                return ResourceManager.GetString("ProgressScreen_FirstSession", resourceCulture);
            }
        }
        
        internal static string ProgressScreen_PersonalRecord {
            get {
                return ResourceManager.GetString("ProgressScreen_PersonalRecord", resourceCulture);
            }
        }
        
        internal static string ProgressScreen_SitToStands {
            get {
                return ResourceManager.GetString("ProgressScreen_SitToStands", resourceCulture);
            }
        }
        
        internal static string ProgressScreen_SitToStands_Message {
            get {
                return ResourceManager.GetString("ProgressScreen_SitToStands_Message", resourceCulture);
            }
        }
        
        internal static string Progress_NoData_Header {
            get {
                return ResourceManager.GetString("Progress_NoData_Header", resourceCulture);
            }
        }
        
        internal static string Progress_NoData_Text {
            get {
                return ResourceManager.GetString("Progress_NoData_Text", resourceCulture);
            }
        }
        
        internal static string Progress_SitToStand_Chart_AxisY {
            get {
                return ResourceManager.GetString("Progress_SitToStand_Chart_AxisY", resourceCulture);
            }
        }
        
        internal static string Progress_SitToStand_Chart_TargetZone {
            get {
                return ResourceManager.GetString("Progress_SitToStand_Chart_TargetZone", resourceCulture);
            }
        }
        
        internal static string Progress_SitToStand_Chart_Title {
            get {
                return ResourceManager.GetString("Progress_SitToStand_Chart_Title", resourceCulture);
            }
        }
        
        internal static string Registration_BeginButton {
            get {
                return ResourceManager.GetString("Registration_BeginButton", resourceCulture);
            }
        }
        
        internal static string Registration_ConfirmEmail_EmailLabel {
            get {
                return ResourceManager.GetString("Registration_ConfirmEmail_EmailLabel", resourceCulture);
            }
        }
        
        internal static string Registration_ConfirmEmail_Header {
            get {
                return ResourceManager.GetString("Registration_ConfirmEmail_Header", resourceCulture);
            }
        }
        
        internal static string Registration_ConfirmEmail_Instructions {
            get {
                return ResourceManager.GetString("Registration_ConfirmEmail_Instructions", resourceCulture);
            }
        }
        
        internal static string Registration_ConfirmEmail_Next {
            get {
                return ResourceManager.GetString("Registration_ConfirmEmail_Next", resourceCulture);
            }
        }
        
        internal static string Registration_ContinueButton {
            get {
                return ResourceManager.GetString("Registration_ContinueButton", resourceCulture);
            }
        }
        
        internal static string Registration_DateOfBirthCaption {
            get {
                return ResourceManager.GetString("Registration_DateOfBirthCaption", resourceCulture);
            }
        }
        
        internal static string Registration_DateOfBirthLabel {
            get {
                return ResourceManager.GetString("Registration_DateOfBirthLabel", resourceCulture);
            }
        }
        
        internal static string Registration_EthnicityLabel2 {
            get {
                return ResourceManager.GetString("Registration_EthnicityLabel2", resourceCulture);
            }
        }
        
        internal static string Registration_FirstNameLabel2 {
            get {
                return ResourceManager.GetString("Registration_FirstNameLabel2", resourceCulture);
            }
        }
        
        internal static string Registration_GenderLabel {
            get {
                return ResourceManager.GetString("Registration_GenderLabel", resourceCulture);
            }
        }
        
        internal static string Registration_GeneralInfo_Footer1 {
            get {
                return ResourceManager.GetString("Registration_GeneralInfo_Footer1", resourceCulture);
            }
        }
        
        internal static string Registration_GeneralInfo_Footer2 {
            get {
                return ResourceManager.GetString("Registration_GeneralInfo_Footer2", resourceCulture);
            }
        }
        
        internal static string Registration_GeneralInfo_Footer3 {
            get {
                return ResourceManager.GetString("Registration_GeneralInfo_Footer3", resourceCulture);
            }
        }
        
        internal static string Registration_LastNameLabel2 {
            get {
                return ResourceManager.GetString("Registration_LastNameLabel2", resourceCulture);
            }
        }
        
        internal static string Registration_Name_Invalid {
            get {
                return ResourceManager.GetString("Registration_Name_Invalid", resourceCulture);
            }
        }
        
        internal static string Registration_PreferredLanguage {
            get {
                return ResourceManager.GetString("Registration_PreferredLanguage", resourceCulture);
            }
        }
        
        internal static string Registration_ReferralPlaceholder_Android {
            get {
                return ResourceManager.GetString("Registration_ReferralPlaceholder_Android", resourceCulture);
            }
        }
        
        internal static string Registration_ReferralPlaceholder_iOS {
            get {
                return ResourceManager.GetString("Registration_ReferralPlaceholder_iOS", resourceCulture);
            }
        }
        
        internal static string Registration_RegisterLabel {
            get {
                return ResourceManager.GetString("Registration_RegisterLabel", resourceCulture);
            }
        }
        
        internal static string Registration_SelectAnOption {
            get {
                return ResourceManager.GetString("Registration_SelectAnOption", resourceCulture);
            }
        }
        
        internal static string Registration_ZipCodeLabel2 {
            get {
                return ResourceManager.GetString("Registration_ZipCodeLabel2", resourceCulture);
            }
        }
        
        internal static string Registration_ZipCode_Invalid {
            get {
                return ResourceManager.GetString("Registration_ZipCode_Invalid", resourceCulture);
            }
        }
        
        internal static string RemindersPrimer_Header {
            get {
                return ResourceManager.GetString("RemindersPrimer_Header", resourceCulture);
            }
        }
        
        internal static string Reminders_Cancel {
            get {
                return ResourceManager.GetString("Reminders_Cancel", resourceCulture);
            }
        }
        
        internal static string Reminders_Disabled {
            get {
                return ResourceManager.GetString("Reminders_Disabled", resourceCulture);
            }
        }
        
        internal static string Reminders_Edit {
            get {
                return ResourceManager.GetString("Reminders_Edit", resourceCulture);
            }
        }
        
        internal static string Reminders_EveryDay {
            get {
                return ResourceManager.GetString("Reminders_EveryDay", resourceCulture);
            }
        }
        
        internal static string Reminders_Friday {
            get {
                return ResourceManager.GetString("Reminders_Friday", resourceCulture);
            }
        }
        
        internal static string Reminders_Monday {
            get {
                return ResourceManager.GetString("Reminders_Monday", resourceCulture);
            }
        }
        
        internal static string Reminders_Saturday {
            get {
                return ResourceManager.GetString("Reminders_Saturday", resourceCulture);
            }
        }
        
        internal static string Reminders_Save {
            get {
                return ResourceManager.GetString("Reminders_Save", resourceCulture);
            }
        }
        
        internal static string Reminders_Sunday {
            get {
                return ResourceManager.GetString("Reminders_Sunday", resourceCulture);
            }
        }
        
        internal static string Reminders_Thursday {
            get {
                return ResourceManager.GetString("Reminders_Thursday", resourceCulture);
            }
        }
        
        internal static string Reminders_Title {
            get {
                return ResourceManager.GetString("Reminders_Title", resourceCulture);
            }
        }
        
        internal static string Reminders_Tuesday {
            get {
                return ResourceManager.GetString("Reminders_Tuesday", resourceCulture);
            }
        }
        
        internal static string Reminders_Wednesday {
            get {
                return ResourceManager.GetString("Reminders_Wednesday", resourceCulture);
            }
        }
        
        internal static string RequestPassword_Instructions {
            get {
                return ResourceManager.GetString("RequestPassword_Instructions", resourceCulture);
            }
        }
        
        internal static string STEADI_Q1 {
            get {
                return ResourceManager.GetString("STEADI_Q1", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13_A1 {
            get {
                return ResourceManager.GetString("STEADI_Q13_A1", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13_A2 {
            get {
                return ResourceManager.GetString("STEADI_Q13_A2", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13_A3 {
            get {
                return ResourceManager.GetString("STEADI_Q13_A3", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13b {
            get {
                return ResourceManager.GetString("STEADI_Q13b", resourceCulture);
            }
        }
        
        internal static string STEADI_Q13c {
            get {
                return ResourceManager.GetString("STEADI_Q13c", resourceCulture);
            }
        }
        
        internal static string STEADI_Q14 {
            get {
                return ResourceManager.GetString("STEADI_Q14", resourceCulture);
            }
        }
        
        internal static string STEADI_Q15 {
            get {
                return ResourceManager.GetString("STEADI_Q15", resourceCulture);
            }
        }
        
        internal static string STEADI_Q1b {
            get {
                return ResourceManager.GetString("STEADI_Q1b", resourceCulture);
            }
        }
        
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        internal static string Settings_AccountText {
            get {
                return ResourceManager.GetString("Settings_AccountText", resourceCulture);
            }
        }
        
        internal static string Settings_AccountTitle {
            get {
                return ResourceManager.GetString("Settings_AccountTitle", resourceCulture);
            }
        }
        
        internal static string Settings_Countdown1SecSelected {
            get {
                return ResourceManager.GetString("Settings_Countdown1SecSelected", resourceCulture);
            }
        }
        
        internal static string Settings_CountdownSelected {
            get {
                return ResourceManager.GetString("Settings_CountdownSelected", resourceCulture);
            }
        }
        
        internal static string Settings_CountdownTitle {
            get {
                return ResourceManager.GetString("Settings_CountdownTitle", resourceCulture);
            }
        }
        
        internal static string Settings_Language_Restart {
            get {
                return ResourceManager.GetString("Settings_Language_Restart", resourceCulture);
            }
        }
        
        internal static string Settings_ReminderDoneButton {
            get {
                return ResourceManager.GetString("Settings_ReminderDoneButton", resourceCulture);
            }
        }
        
        internal static string Settings_Reminder_AllowNotificationsLabel {
            get {
                return ResourceManager.GetString("Settings_Reminder_AllowNotificationsLabel", resourceCulture);
            }
        }
        
        internal static string Settings_Reminder_ContactSupportLabel {
            get {
                return ResourceManager.GetString("Settings_Reminder_ContactSupportLabel", resourceCulture);
            }
        }
        
        internal static string Settings_Reminder_EnableInstructionsLabel {
            get {
                return ResourceManager.GetString("Settings_Reminder_EnableInstructionsLabel", resourceCulture);
            }
        }
        
        internal static string Settings_Reminder_GoToSettingsButton {
            get {
                return ResourceManager.GetString("Settings_Reminder_GoToSettingsButton", resourceCulture);
            }
        }
        
        internal static string Settings_Reminder_NeedHelpLabel {
            get {
                return ResourceManager.GetString("Settings_Reminder_NeedHelpLabel", resourceCulture);
            }
        }
        
        internal static string StopExercise_StopForNowButton {
            get {
                return ResourceManager.GetString("StopExercise_StopForNowButton", resourceCulture);
            }
        }
        
        internal static string SupportEmail {
            get {
                return ResourceManager.GetString("SupportEmail", resourceCulture);
            }
        }
        
        internal static string TermsAndConditionsUrl {
            get {
                return ResourceManager.GetString("TermsAndConditionsUrl", resourceCulture);
            }
        }
        
        internal static string Train {
            get {
                return ResourceManager.GetString("Train", resourceCulture);
            }
        }
        
        internal static string Training {
            get {
                return ResourceManager.GetString("Training", resourceCulture);
            }
        }
        
        internal static string WhatsNew_LearnMore {
            get {
                return ResourceManager.GetString("WhatsNew_LearnMore", resourceCulture);
            }
        }
        
        internal static string WhatsNew_NothingNew {
            get {
                return ResourceManager.GetString("WhatsNew_NothingNew", resourceCulture);
            }
        }
        
        internal static string WhatsNew_NothingNew_Header {
            get {
                return ResourceManager.GetString("WhatsNew_NothingNew_Header", resourceCulture);
            }
        }
        
        internal static string WhatsNew_Title {
            get {
                return ResourceManager.GetString("WhatsNew_Title", resourceCulture);
            }
        }
        
        internal static string Year {
            get {
                return ResourceManager.GetString("Year", resourceCulture);
            }
        }
        
        internal static string Year_Hint {
            get {
                return ResourceManager.GetString("Year_Hint", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
            
        internal static string Category_RecentHeader {
            get {
                return ResourceManager.GetString("Category_RecentHeader", resourceCulture);
            }
        }
        
        internal static string Category_RecentPlay {
            get {
                return ResourceManager.GetString("Category_RecentPlay", resourceCulture);
            }
        }
    }
}
