namespace RenneDex.Strings {
    internal partial class AppResources {
        
        internal static string Calendar_Saturday_Initial {
            get {
                return ResourceManager.GetString("Calendar_Saturday_Initial", resourceCulture);
            }
        }
        
        internal static string ExerciseDone_CountdownLeft {
            get {
                return ResourceManager.GetString("ExerciseDone_CountdownLeft", resourceCulture);
            }
        }
        
        internal static string Stroop_ColorChoices {
            get {
                return ResourceManager.GetString("Stroop_ColorChoices", resourceCulture);
            }
        }
        
        internal static string Stroop_ColorToTextEasy {
            get {
                return ResourceManager.GetString("Stroop_ColorToTextEasy", resourceCulture);
            }
        }
        
        internal static string Stroop_TextChoices {
            get {
                return ResourceManager.GetString("Stroop_TextChoices", resourceCulture);
            }
        }
        
        internal static string Stroop_ColorToColor {
            get {
                return ResourceManager.GetString("Stroop_ColorToColor", resourceCulture);
            }
        }
        
        internal static string Stroop_ColorToTextHard {
            get {
                return ResourceManager.GetString("Stroop_ColorToTextHard", resourceCulture);
            }
        }
        
        internal static string Stroop_ColorToTextMedium {
            get {
                return ResourceManager.GetString("Stroop_ColorToTextMedium", resourceCulture);
            }
        }
        
        internal static string Stroop_TextToColor {
            get {
                return ResourceManager.GetString("Stroop_TextToColor", resourceCulture);
            }
        }
        
        internal static string Stroop_TextToText {
            get {
                return ResourceManager.GetString("Stroop_TextToText", resourceCulture);
            }
        }
        
        internal static string PostExercise_BlurbNoScore {
            get {
                return ResourceManager.GetString("PostExercise_BlurbNoScore", resourceCulture);
            }
        }
        
        internal static string HomeStandard_ComeBack {
            get {
                return ResourceManager.GetString("HomeStandard_ComeBack", resourceCulture);
            }
        }
        
        internal static string Shapes_HowMany2Legs {
            get {
                return ResourceManager.GetString("Shapes_HowMany2Legs", resourceCulture);
            }
        }
        
        internal static string Shapes_HowMany4Legs {
            get {
                return ResourceManager.GetString("Shapes_HowMany4Legs", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyColors {
            get {
                return ResourceManager.GetString("Shapes_HowManyColors", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyEggs {
            get {
                return ResourceManager.GetString("Shapes_HowManyEggs", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyFins {
            get {
                return ResourceManager.GetString("Shapes_HowManyFins", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyFly {
            get {
                return ResourceManager.GetString("Shapes_HowManyFly", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyShapes {
            get {
                return ResourceManager.GetString("Shapes_HowManyShapes", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyWater {
            get {
                return ResourceManager.GetString("Shapes_HowManyWater", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyWings {
            get {
                return ResourceManager.GetString("Shapes_HowManyWings", resourceCulture);
            }
        }
        
        internal static string Sg_animal_bat {
            get {
                return ResourceManager.GetString("Sg_animal_bat", resourceCulture);
            }
        }
        
        internal static string Sg_animal_butterfly {
            get {
                return ResourceManager.GetString("Sg_animal_butterfly", resourceCulture);
            }
        }
        
        internal static string Sg_animal_cat {
            get {
                return ResourceManager.GetString("Sg_animal_cat", resourceCulture);
            }
        }
        
        internal static string Sg_animal_cow {
            get {
                return ResourceManager.GetString("Sg_animal_cow", resourceCulture);
            }
        }
        
        internal static string Sg_animal_crab {
            get {
                return ResourceManager.GetString("Sg_animal_crab", resourceCulture);
            }
        }
        
        internal static string Sg_animal_dog {
            get {
                return ResourceManager.GetString("Sg_animal_dog", resourceCulture);
            }
        }
        
        internal static string Sg_animal_dolphin {
            get {
                return ResourceManager.GetString("Sg_animal_dolphin", resourceCulture);
            }
        }
        
        internal static string Sg_animal_duck {
            get {
                return ResourceManager.GetString("Sg_animal_duck", resourceCulture);
            }
        }
        
        internal static string Sg_animal_eagle {
            get {
                return ResourceManager.GetString("Sg_animal_eagle", resourceCulture);
            }
        }
        
        internal static string Sg_animal_elephant {
            get {
                return ResourceManager.GetString("Sg_animal_elephant", resourceCulture);
            }
        }
        
        internal static string Sg_animal_fish {
            get {
                return ResourceManager.GetString("Sg_animal_fish", resourceCulture);
            }
        }
        
        internal static string Sg_animal_giraffe {
            get {
                return ResourceManager.GetString("Sg_animal_giraffe", resourceCulture);
            }
        }
        
        internal static string Sg_animal_horse {
            get {
                return ResourceManager.GetString("Sg_animal_horse", resourceCulture);
            }
        }
        
        internal static string Sg_animal_hummingbird {
            get {
                return ResourceManager.GetString("Sg_animal_hummingbird", resourceCulture);
            }
        }
        
        internal static string Sg_animal_lion {
            get {
                return ResourceManager.GetString("Sg_animal_lion", resourceCulture);
            }
        }
        
        internal static string Sg_animal_lobster {
            get {
                return ResourceManager.GetString("Sg_animal_lobster", resourceCulture);
            }
        }
        
        internal static string Sg_animal_ostrich {
            get {
                return ResourceManager.GetString("Sg_animal_ostrich", resourceCulture);
            }
        }
        
        internal static string Sg_animal_pelican {
            get {
                return ResourceManager.GetString("Sg_animal_pelican", resourceCulture);
            }
        }
        
        internal static string Sg_animal_penguin {
            get {
                return ResourceManager.GetString("Sg_animal_penguin", resourceCulture);
            }
        }
        
        internal static string Sg_animal_rabbit {
            get {
                return ResourceManager.GetString("Sg_animal_rabbit", resourceCulture);
            }
        }
        
        internal static string Sg_animal_squirrel {
            get {
                return ResourceManager.GetString("Sg_animal_squirrel", resourceCulture);
            }
        }
        
        internal static string Sg_animal_turtle {
            get {
                return ResourceManager.GetString("Sg_animal_turtle", resourceCulture);
            }
        }
        
        internal static string Sg_shape_circle {
            get {
                return ResourceManager.GetString("Sg_shape_circle", resourceCulture);
            }
        }
        
        internal static string Sg_shape_diamond {
            get {
                return ResourceManager.GetString("Sg_shape_diamond", resourceCulture);
            }
        }
        
        internal static string Sg_shape_square {
            get {
                return ResourceManager.GetString("Sg_shape_square", resourceCulture);
            }
        }
        
        internal static string Sg_shape_star {
            get {
                return ResourceManager.GetString("Sg_shape_star", resourceCulture);
            }
        }
        
        internal static string Sg_shape_triangle {
            get {
                return ResourceManager.GetString("Sg_shape_triangle", resourceCulture);
            }
        }
        
        internal static string Shapes_Question {
            get {
                return ResourceManager.GetString("Shapes_Question", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyBall {
            get {
                return ResourceManager.GetString("Shapes_HowManyBall", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManySnowIce {
            get {
                return ResourceManager.GetString("Shapes_HowManySnowIce", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManySummer {
            get {
                return ResourceManager.GetString("Shapes_HowManySummer", resourceCulture);
            }
        }
        
        internal static string Shapes_HowManyWaterSports {
            get {
                return ResourceManager.GetString("Shapes_HowManyWaterSports", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_alpine_skiing {
            get {
                return ResourceManager.GetString("Sg_olympics_alpine_skiing", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_archery {
            get {
                return ResourceManager.GetString("Sg_olympics_archery", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_athletics {
            get {
                return ResourceManager.GetString("Sg_olympics_athletics", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_basketball {
            get {
                return ResourceManager.GetString("Sg_olympics_basketball", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_bobsleigh {
            get {
                return ResourceManager.GetString("Sg_olympics_bobsleigh", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_canoeing {
            get {
                return ResourceManager.GetString("Sg_olympics_canoeing", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_curling {
            get {
                return ResourceManager.GetString("Sg_olympics_curling", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_cycling {
            get {
                return ResourceManager.GetString("Sg_olympics_cycling", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_diving {
            get {
                return ResourceManager.GetString("Sg_olympics_diving", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_equestrian {
            get {
                return ResourceManager.GetString("Sg_olympics_equestrian", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_fencing {
            get {
                return ResourceManager.GetString("Sg_olympics_fencing", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_figure_skating {
            get {
                return ResourceManager.GetString("Sg_olympics_figure_skating", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_football {
            get {
                return ResourceManager.GetString("Sg_olympics_football", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_golf {
            get {
                return ResourceManager.GetString("Sg_olympics_golf", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_gymnastics {
            get {
                return ResourceManager.GetString("Sg_olympics_gymnastics", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_ice_hockey {
            get {
                return ResourceManager.GetString("Sg_olympics_ice_hockey", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_luge {
            get {
                return ResourceManager.GetString("Sg_olympics_luge", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_running {
            get {
                return ResourceManager.GetString("Sg_olympics_running", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_sailing {
            get {
                return ResourceManager.GetString("Sg_olympics_sailing", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_shooting {
            get {
                return ResourceManager.GetString("Sg_olympics_shooting", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_ski_jumping {
            get {
                return ResourceManager.GetString("Sg_olympics_ski_jumping", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_snowboarding {
            get {
                return ResourceManager.GetString("Sg_olympics_snowboarding", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_speed_skating {
            get {
                return ResourceManager.GetString("Sg_olympics_speed_skating", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_swimming {
            get {
                return ResourceManager.GetString("Sg_olympics_swimming", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_synchronized_swimming {
            get {
                return ResourceManager.GetString("Sg_olympics_synchronized_swimming", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_tennis {
            get {
                return ResourceManager.GetString("Sg_olympics_tennis", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_water_polo {
            get {
                return ResourceManager.GetString("Sg_olympics_water_polo", resourceCulture);
            }
        }
        
        internal static string Sg_olympics_weightlifting {
            get {
                return ResourceManager.GetString("Sg_olympics_weightlifting", resourceCulture);
            }
        }
        
        internal static string Blurb_DefaultIfMissing {
            get {
                return ResourceManager.GetString("Blurb_DefaultIfMissing", resourceCulture);
            }
        }
        
        internal static string ProgressPopup_Title {
            get {
                return ResourceManager.GetString("ProgressPopup_Title", resourceCulture);
            }
        }
        
        internal static string HomeScreen_DoneForToday {
            get {
                return ResourceManager.GetString("HomeScreen_DoneForToday", resourceCulture);
            }
        }
        
        internal static string HomeScreen_TrainingLevel {
            get {
                return ResourceManager.GetString("HomeScreen_TrainingLevel", resourceCulture);
            }
        }
        
        internal static string Female {
            get {
                return ResourceManager.GetString("Female", resourceCulture);
            }
        }
        
        internal static string Male {
            get {
                return ResourceManager.GetString("Male", resourceCulture);
            }
        }
        
        internal static string ExerciseDone_TriviaName {
            get {
                return ResourceManager.GetString("ExerciseDone_TriviaName", resourceCulture);
            }
        }
        
        internal static string Trivia_AnswerTitle {
            get {
                return ResourceManager.GetString("Trivia_AnswerTitle", resourceCulture);
            }
        }
        
        internal static string Trivia_Medium {
            get {
                return ResourceManager.GetString("Trivia_Medium", resourceCulture);
            }
        }
        
        internal static string Trivia_PointsTitle {
            get {
                return ResourceManager.GetString("Trivia_PointsTitle", resourceCulture);
            }
        }
        
        internal static string Trivia_Slow {
            get {
                return ResourceManager.GetString("Trivia_Slow", resourceCulture);
            }
        }
        
        internal static string Trivia_VeryFast {
            get {
                return ResourceManager.GetString("Trivia_VeryFast", resourceCulture);
            }
        }
        
        internal static string Trivia_Wrong {
            get {
                return ResourceManager.GetString("Trivia_Wrong", resourceCulture);
            }
        }
        
        internal static string Exercise_DoneCongrats {
            get {
                return ResourceManager.GetString("Exercise_DoneCongrats", resourceCulture);
            }
        }
        
        internal static string Trivia_TotalPoints {
            get {
                return ResourceManager.GetString("Trivia_TotalPoints", resourceCulture);
            }
        }
        
        internal static string ResetPassword_Title {
            get {
                return ResourceManager.GetString("ResetPassword_Title", resourceCulture);
            }
        }
        
        internal static string CheckinProgress_Loading {
            get {
                return ResourceManager.GetString("CheckinProgress_Loading", resourceCulture);
            }
        }
        
        internal static string CheckinProgress_BackButton {
            get {
                return ResourceManager.GetString("CheckinProgress_BackButton", resourceCulture);
            }
        }
        
        internal static string CheckinProgress_Standups {
            get {
                return ResourceManager.GetString("CheckinProgress_Standups", resourceCulture);
            }
        }
        
        internal static string CheckinProgress_NextButton {
            get {
                return ResourceManager.GetString("CheckinProgress_NextButton", resourceCulture);
            }
        }
        
        internal static string OddManOut_Question {
            get {
                return ResourceManager.GetString("OddManOut_Question", resourceCulture);
            }
        }
        
        internal static string TandC_Back {
            get {
                return ResourceManager.GetString("TandC_Back", resourceCulture);
            }
        }
        
        internal static string TandC_Loading {
            get {
                return ResourceManager.GetString("TandC_Loading", resourceCulture);
            }
        }
        
        internal static string Training_PickYourOwn {
            get {
                return ResourceManager.GetString("Training_PickYourOwn", resourceCulture);
            }
        }
        
        internal static string ResetPassword_MinCharError {
            get {
                return ResourceManager.GetString("ResetPassword_MinCharError", resourceCulture);
            }
        }
        
        internal static string WhatsNew_Loading {
            get {
                return ResourceManager.GetString("WhatsNew_Loading", resourceCulture);
            }
        }
        
        internal static string Training_ScrollForMore {
            get {
                return ResourceManager.GetString("Training_ScrollForMore", resourceCulture);
            }
        }
        
        internal static string TriviaSites_Question {
            get {
                return ResourceManager.GetString("TriviaSites_Question", resourceCulture);
            }
        }
        
        internal static string Placeholder_ErrorMsg {
            get {
                return ResourceManager.GetString("Placeholder_ErrorMsg", resourceCulture);
            }
        }
        
        internal static string MainMenu_Back {
            get {
                return ResourceManager.GetString("MainMenu_Back", resourceCulture);
            }
        }
        
        internal static string MainMenu_CountdownInstructions {
            get {
                return ResourceManager.GetString("MainMenu_CountdownInstructions", resourceCulture);
            }
        }
        
        internal static string Branelin {
            get {
                return ResourceManager.GetString("Branelin", resourceCulture);
            }
        }
        
        internal static string Calendar_DateRangeTitle {
            get {
                return ResourceManager.GetString("Calendar_DateRangeTitle", resourceCulture);
            }
        }
        
        internal static string Body_Back {
            get {
                return ResourceManager.GetString("Body_Back", resourceCulture);
            }
        }
        
        internal static string Body_Front {
            get {
                return ResourceManager.GetString("Body_Front", resourceCulture);
            }
        }
        
        internal static string Error_NoInternetCancel {
            get {
                return ResourceManager.GetString("Error_NoInternetCancel", resourceCulture);
            }
        }
        
        internal static string Error_NoInternetMsg {
            get {
                return ResourceManager.GetString("Error_NoInternetMsg", resourceCulture);
            }
        }
        
        internal static string Error_NoInternetTitle {
            get {
                return ResourceManager.GetString("Error_NoInternetTitle", resourceCulture);
            }
        }
        
        internal static string PDEF_FallsFreeConfirm_Msg {
            get {
                return ResourceManager.GetString("PDEF_FallsFreeConfirm_Msg", resourceCulture);
            }
        }
        
        internal static string PDEF_FallsFreeConfirm_No {
            get {
                return ResourceManager.GetString("PDEF_FallsFreeConfirm_No", resourceCulture);
            }
        }
        
        internal static string PDEF_FallsFreeConfirm_Title {
            get {
                return ResourceManager.GetString("PDEF_FallsFreeConfirm_Title", resourceCulture);
            }
        }
        
        internal static string PDEF_FallsFreeConfirm_Yes {
            get {
                return ResourceManager.GetString("PDEF_FallsFreeConfirm_Yes", resourceCulture);
            }
        }
        
        internal static string Exercise_Replay {
            get {
                return ResourceManager.GetString("Exercise_Replay", resourceCulture);
            }
        }
        
        internal static string Exercise_ShowNotes {
            get {
                return ResourceManager.GetString("Exercise_ShowNotes", resourceCulture);
            }
        }
        
        internal static string StopExercise_StopTodayAreYouSure {
            get {
                return ResourceManager.GetString("StopExercise_StopTodayAreYouSure", resourceCulture);
            }
        }
        
        internal static string StopExercise_StopAreYouSureTitle {
            get {
                return ResourceManager.GetString("StopExercise_StopAreYouSureTitle", resourceCulture);
            }
        }
        
        internal static string StopExercise_AreYouSureNo {
            get {
                return ResourceManager.GetString("StopExercise_AreYouSureNo", resourceCulture);
            }
        }
        
        internal static string StopExercise_AreYouSureYes {
            get {
                return ResourceManager.GetString("StopExercise_AreYouSureYes", resourceCulture);
            }
        }
        
        internal static string CheckinProgress_NoDataAtAll {
            get {
                return ResourceManager.GetString("CheckinProgress_NoDataAtAll", resourceCulture);
            }
        }
        
        internal static string ForgotPass_RequestPlaceholder {
            get {
                return ResourceManager.GetString("ForgotPass_RequestPlaceholder", resourceCulture);
            }
        }
        
        internal static string BodyPain_Ankle {
            get {
                return ResourceManager.GetString("BodyPain_Ankle", resourceCulture);
            }
        }
        
        internal static string BodyPain_Calf {
            get {
                return ResourceManager.GetString("BodyPain_Calf", resourceCulture);
            }
        }
        
        internal static string BodyPain_Chest {
            get {
                return ResourceManager.GetString("BodyPain_Chest", resourceCulture);
            }
        }
        
        internal static string BodyPain_Elbow {
            get {
                return ResourceManager.GetString("BodyPain_Elbow", resourceCulture);
            }
        }
        
        internal static string BodyPain_Foot {
            get {
                return ResourceManager.GetString("BodyPain_Foot", resourceCulture);
            }
        }
        
        internal static string BodyPain_Hamstring {
            get {
                return ResourceManager.GetString("BodyPain_Hamstring", resourceCulture);
            }
        }
        
        internal static string BodyPain_Hand {
            get {
                return ResourceManager.GetString("BodyPain_Hand", resourceCulture);
            }
        }
        
        internal static string BodyPain_Head {
            get {
                return ResourceManager.GetString("BodyPain_Head", resourceCulture);
            }
        }
        
        internal static string BodyPain_Hip {
            get {
                return ResourceManager.GetString("BodyPain_Hip", resourceCulture);
            }
        }
        
        internal static string BodyPain_Knee {
            get {
                return ResourceManager.GetString("BodyPain_Knee", resourceCulture);
            }
        }
        
        internal static string BodyPain_LowerBack {
            get {
                return ResourceManager.GetString("BodyPain_LowerBack", resourceCulture);
            }
        }
        
        internal static string BodyPain_Neck {
            get {
                return ResourceManager.GetString("BodyPain_Neck", resourceCulture);
            }
        }
        
        internal static string BodyPain_Shin {
            get {
                return ResourceManager.GetString("BodyPain_Shin", resourceCulture);
            }
        }
        
        internal static string BodyPain_Shoulder {
            get {
                return ResourceManager.GetString("BodyPain_Shoulder", resourceCulture);
            }
        }
        
        internal static string BodyPain_Stomach {
            get {
                return ResourceManager.GetString("BodyPain_Stomach", resourceCulture);
            }
        }
        
        internal static string BodyPain_Thigh {
            get {
                return ResourceManager.GetString("BodyPain_Thigh", resourceCulture);
            }
        }
        
        internal static string BodyPain_UpperBack {
            get {
                return ResourceManager.GetString("BodyPain_UpperBack", resourceCulture);
            }
        }
        
        internal static string PainPicker_Back {
            get {
                return ResourceManager.GetString("PainPicker_Back", resourceCulture);
            }
        }
        
        internal static string PainPicker_UpperBack {
            get {
                return ResourceManager.GetString("PainPicker_UpperBack", resourceCulture);
            }
        }
        
        internal static string PainPicker_LowerBack {
            get {
                return ResourceManager.GetString("PainPicker_LowerBack", resourceCulture);
            }
        }
        
        internal static string PainPicker_Hip {
            get {
                return ResourceManager.GetString("PainPicker_Hip", resourceCulture);
            }
        }
        
        internal static string PainPicker_LeftHip {
            get {
                return ResourceManager.GetString("PainPicker_LeftHip", resourceCulture);
            }
        }
        
        internal static string PainPicker_RightHip {
            get {
                return ResourceManager.GetString("PainPicker_RightHip", resourceCulture);
            }
        }
        
        internal static string PainPicker_Legs {
            get {
                return ResourceManager.GetString("PainPicker_Legs", resourceCulture);
            }
        }
        
        internal static string PainPicker_UpperLeg {
            get {
                return ResourceManager.GetString("PainPicker_UpperLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_UpperLegLeft {
            get {
                return ResourceManager.GetString("PainPicker_UpperLegLeft", resourceCulture);
            }
        }
        
        internal static string PainPicker_UpperLegRight {
            get {
                return ResourceManager.GetString("PainPicker_UpperLegRight", resourceCulture);
            }
        }
        
        internal static string PainPicker_Knee {
            get {
                return ResourceManager.GetString("PainPicker_Knee", resourceCulture);
            }
        }
        
        internal static string PainPicker_LowerLeg {
            get {
                return ResourceManager.GetString("PainPicker_LowerLeg", resourceCulture);
            }
        }
        
        internal static string PainPicker_Ankle {
            get {
                return ResourceManager.GetString("PainPicker_Ankle", resourceCulture);
            }
        }
        
        internal static string PainPicker_AnkleLeft {
            get {
                return ResourceManager.GetString("PainPicker_AnkleLeft", resourceCulture);
            }
        }
        
        internal static string PainPicker_AnkleRight {
            get {
                return ResourceManager.GetString("PainPicker_AnkleRight", resourceCulture);
            }
        }
        
        internal static string PainPicker_Feet {
            get {
                return ResourceManager.GetString("PainPicker_Feet", resourceCulture);
            }
        }
        
        internal static string PainPicker_FeetLeft {
            get {
                return ResourceManager.GetString("PainPicker_FeetLeft", resourceCulture);
            }
        }
        
        internal static string PainPicker_FeetRight {
            get {
                return ResourceManager.GetString("PainPicker_FeetRight", resourceCulture);
            }
        }
        
        internal static string PainPicker_Other {
            get {
                return ResourceManager.GetString("PainPicker_Other", resourceCulture);
            }
        }
        
        internal static string Diverse {
            get {
                return ResourceManager.GetString("Diverse", resourceCulture);
            }
        }
        
        internal static string Placeholder_NoTasks {
            get {
                return ResourceManager.GetString("Placeholder_NoTasks", resourceCulture);
            }
        }
        
        internal static string Placeholder_NullTasks {
            get {
                return ResourceManager.GetString("Placeholder_NullTasks", resourceCulture);
            }
        }
        
        internal static string TriviaAnimal_Question {
            get {
                return ResourceManager.GetString("TriviaAnimal_Question", resourceCulture);
            }
        }
        
        internal static string TriviaOlympic_Question {
            get {
                return ResourceManager.GetString("TriviaOlympic_Question", resourceCulture);
            }
        }
        
        internal static string TandC_Next {
            get {
                return ResourceManager.GetString("TandC_Next", resourceCulture);
            }
        }
        
        internal static string Support_EmailBody {
            get {
                return ResourceManager.GetString("Support_EmailBody", resourceCulture);
            }
        }
        
        internal static string Support_EmailSubject {
            get {
                return ResourceManager.GetString("Support_EmailSubject", resourceCulture);
            }
        }
        
        internal static string Support_EmailErrorMessage {
            get {
                return ResourceManager.GetString("Support_EmailErrorMessage", resourceCulture);
            }
        }
        
        internal static string Support_EmailErrorOK {
            get {
                return ResourceManager.GetString("Support_EmailErrorOK", resourceCulture);
            }
        }
        
        internal static string Support_EmailErrorTitle {
            get {
                return ResourceManager.GetString("Support_EmailErrorTitle", resourceCulture);
            }
        }
        
        internal static string Simon_NymblsTurn {
            get {
                return ResourceManager.GetString("Simon_NymblsTurn", resourceCulture);
            }
        }
        
        internal static string Simon_YourTurn {
            get {
                return ResourceManager.GetString("Simon_YourTurn", resourceCulture);
            }
        }
        
        internal static string Tutorial_NextButton {
            get {
                return ResourceManager.GetString("Tutorial_NextButton", resourceCulture);
            }
        }
        
        internal static string Tutorial_PracticeButton {
            get {
                return ResourceManager.GetString("Tutorial_PracticeButton", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Text {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Text", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Title {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Title", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Ok {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Ok", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Step2 {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Step2", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Step3 {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Step3", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Step4 {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Step4", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Step1 {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Step1", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_TryAgain {
            get {
                return ResourceManager.GetString("Tutorial_Simon_TryAgain", resourceCulture);
            }
        }
        
        internal static string Simon_CurrentScore {
            get {
                return ResourceManager.GetString("Simon_CurrentScore", resourceCulture);
            }
        }
        
        internal static string Simon_HighScore {
            get {
                return ResourceManager.GetString("Simon_HighScore", resourceCulture);
            }
        }
        
        internal static string ResetPassword_NullDataAPI {
            get {
                return ResourceManager.GetString("ResetPassword_NullDataAPI", resourceCulture);
            }
        }
        
        internal static string UpdateAccount_NullDataAPI {
            get {
                return ResourceManager.GetString("UpdateAccount_NullDataAPI", resourceCulture);
            }
        }
        
        internal static string AppCompat_ErrorLoginCancelButton {
            get {
                return ResourceManager.GetString("AppCompat_ErrorLoginCancelButton", resourceCulture);
            }
        }
        
        internal static string DOB_AreYouSure {
            get {
                return ResourceManager.GetString("DOB_AreYouSure", resourceCulture);
            }
        }
        
        internal static string DOB_Instructions {
            get {
                return ResourceManager.GetString("DOB_Instructions", resourceCulture);
            }
        }
        
        internal static string DOB_NextButton {
            get {
                return ResourceManager.GetString("DOB_NextButton", resourceCulture);
            }
        }
        
        internal static string DOB_AreYouSureNo {
            get {
                return ResourceManager.GetString("DOB_AreYouSureNo", resourceCulture);
            }
        }
        
        internal static string DOB_AreYouSureTitle {
            get {
                return ResourceManager.GetString("DOB_AreYouSureTitle", resourceCulture);
            }
        }
        
        internal static string DOB_AreYouSureYes {
            get {
                return ResourceManager.GetString("DOB_AreYouSureYes", resourceCulture);
            }
        }
        
        internal static string DOB_Saving {
            get {
                return ResourceManager.GetString("DOB_Saving", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorOK {
            get {
                return ResourceManager.GetString("DOB_ErrorOK", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorTitle {
            get {
                return ResourceManager.GetString("DOB_ErrorTitle", resourceCulture);
            }
        }
        
        internal static string DOB_ErrorMessage {
            get {
                return ResourceManager.GetString("DOB_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string ReminderSaving {
            get {
                return ResourceManager.GetString("ReminderSaving", resourceCulture);
            }
        }
        
        internal static string DailyReminders_Off {
            get {
                return ResourceManager.GetString("DailyReminders_Off", resourceCulture);
            }
        }
        
        internal static string Refresh_Error {
            get {
                return ResourceManager.GetString("Refresh_Error", resourceCulture);
            }
        }
        
        internal static string Refresh_ErrorLogout {
            get {
                return ResourceManager.GetString("Refresh_ErrorLogout", resourceCulture);
            }
        }
        
        internal static string Refresh_ErrorRetry {
            get {
                return ResourceManager.GetString("Refresh_ErrorRetry", resourceCulture);
            }
        }
        
        internal static string PostExercise_BlurbSimon {
            get {
                return ResourceManager.GetString("PostExercise_BlurbSimon", resourceCulture);
            }
        }
        
        internal static string GenericLoading {
            get {
                return ResourceManager.GetString("GenericLoading", resourceCulture);
            }
        }
        
        internal static string Registration_CompanyCodeLabel {
            get {
                return ResourceManager.GetString("Registration_CompanyCodeLabel", resourceCulture);
            }
        }
        
        internal static string Registration_Email1Label {
            get {
                return ResourceManager.GetString("Registration_Email1Label", resourceCulture);
            }
        }
        
        internal static string Registration_Email2Label {
            get {
                return ResourceManager.GetString("Registration_Email2Label", resourceCulture);
            }
        }
        
        internal static string Registration_FirstNameLabel {
            get {
                return ResourceManager.GetString("Registration_FirstNameLabel", resourceCulture);
            }
        }
    }
}
