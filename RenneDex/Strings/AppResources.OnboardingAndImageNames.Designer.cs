namespace RenneDex.Strings {
    internal partial class AppResources {
        
        internal static string Onboarding_GameStyleHeader {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleHeader", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleCompetitive {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleCompetitive", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleCasual {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleCasual", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleResponseHeader {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleResponseHeader", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleResponseOwnPace {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleResponseOwnPace", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleResponseCompetitive {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleResponseCompetitive", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameTitle {
            get {
                return ResourceManager.GetString("Onboarding_GameTitle", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_TopText {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_TopText", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_TopText_Seated {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_TopText_Seated", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_BottomText_Seated {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_BottomText_Seated", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_NextButton {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_NextButton", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_BackButton {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_BackButton", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_Header {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_Description_Low {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_Description_Low", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_Description_Light {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_Description_Light", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_Description_Moderate {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_Description_Moderate", resourceCulture);
            }
        }
        
        internal static string Onboarding_PhysicalSummary_Description_Vigorous {
            get {
                return ResourceManager.GetString("Onboarding_PhysicalSummary_Description_Vigorous", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Physical_Done_Headline {
            get {
                return ResourceManager.GetString("OnBoarding_Physical_Done_Headline", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Physical_Done_SubHeader {
            get {
                return ResourceManager.GetString("OnBoarding_Physical_Done_SubHeader", resourceCulture);
            }
        }
        
        internal static string OnBoarding_Physical_Done_Text {
            get {
                return ResourceManager.GetString("OnBoarding_Physical_Done_Text", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_Welcome_Header {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_Welcome_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_Welcome_Description {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_Welcome_Description", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_Welcome_Quote {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_Welcome_Quote", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_Description_Header {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_Description_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_Description_Body {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_Description_Body", resourceCulture);
            }
        }
        
        internal static string Onboarding_PersonalizeEducation_HeaderTitle {
            get {
                return ResourceManager.GetString("Onboarding_PersonalizeEducation_HeaderTitle", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string Activity_SavingResponses {
            get {
                return ResourceManager.GetString("Activity_SavingResponses", resourceCulture);
            }
        }
        
        internal static string BackWithArrow {
            get {
                return ResourceManager.GetString("BackWithArrow", resourceCulture);
            }
        }
        
        internal static string NextWithArrow {
            get {
                return ResourceManager.GetString("NextWithArrow", resourceCulture);
            }
        }
        
        internal static string ContinueWithArrow {
            get {
                return ResourceManager.GetString("ContinueWithArrow", resourceCulture);
            }
        }
        
        internal static string MainMenu_OverviewVideo {
            get {
                return ResourceManager.GetString("MainMenu_OverviewVideo", resourceCulture);
            }
        }
        
        internal static string Bullet {
            get {
                return ResourceManager.GetString("Bullet", resourceCulture);
            }
        }
        
        internal static string Onboarding_EducationThanks_Header {
            get {
                return ResourceManager.GetString("Onboarding_EducationThanks_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_EducationThanks_Body {
            get {
                return ResourceManager.GetString("Onboarding_EducationThanks_Body", resourceCulture);
            }
        }
        
        internal static string ContinueToTraining {
            get {
                return ResourceManager.GetString("ContinueToTraining", resourceCulture);
            }
        }
        
        internal static string Settings_GameTitle {
            get {
                return ResourceManager.GetString("Settings_GameTitle", resourceCulture);
            }
        }
        
        internal static string Settings_GameSubTitle {
            get {
                return ResourceManager.GetString("Settings_GameSubTitle", resourceCulture);
            }
        }
        
        internal static string Settings_Difficulty_EasyMain {
            get {
                return ResourceManager.GetString("Settings_Difficulty_EasyMain", resourceCulture);
            }
        }
        
        internal static string Settings_Difficulty_EasySub {
            get {
                return ResourceManager.GetString("Settings_Difficulty_EasySub", resourceCulture);
            }
        }
        
        internal static string Settings_Difficulty_ChallengingMain {
            get {
                return ResourceManager.GetString("Settings_Difficulty_ChallengingMain", resourceCulture);
            }
        }
        
        internal static string Settings_Difficulty_ChallengingSub {
            get {
                return ResourceManager.GetString("Settings_Difficulty_ChallengingSub", resourceCulture);
            }
        }
        
        internal static string GenericSaving {
            get {
                return ResourceManager.GetString("GenericSaving", resourceCulture);
            }
        }
        
        internal static string Roadmap_Title {
            get {
                return ResourceManager.GetString("Roadmap_Title", resourceCulture);
            }
        }
        
        internal static string Roadmap_Body {
            get {
                return ResourceManager.GetString("Roadmap_Body", resourceCulture);
            }
        }
        
        internal static string Roadmap_Complete_Title {
            get {
                return ResourceManager.GetString("Roadmap_Complete_Title", resourceCulture);
            }
        }
        
        internal static string Roadmap_Complete_Body {
            get {
                return ResourceManager.GetString("Roadmap_Complete_Body", resourceCulture);
            }
        }
        
        internal static string Roadmap_NavTitle {
            get {
                return ResourceManager.GetString("Roadmap_NavTitle", resourceCulture);
            }
        }
        
        internal static string GameStyle_Description {
            get {
                return ResourceManager.GetString("GameStyle_Description", resourceCulture);
            }
        }
        
        internal static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        internal static string PlayVideo_Label {
            get {
                return ResourceManager.GetString("PlayVideo_Label", resourceCulture);
            }
        }
        
        internal static string WhatNextWithArrow {
            get {
                return ResourceManager.GetString("WhatNextWithArrow", resourceCulture);
            }
        }
        
        internal static string WhatNext {
            get {
                return ResourceManager.GetString("WhatNext", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleDone_Header {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleDone_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_GameStyleDone_Description {
            get {
                return ResourceManager.GetString("Onboarding_GameStyleDone_Description", resourceCulture);
            }
        }
        
        internal static string GoToTraining {
            get {
                return ResourceManager.GetString("GoToTraining", resourceCulture);
            }
        }
        
        internal static string Day1IntroVideo_BeforeFirstHeader {
            get {
                return ResourceManager.GetString("Day1IntroVideo_BeforeFirstHeader", resourceCulture);
            }
        }
        
        internal static string Day1IntroVideo_BeforeFirstInstructions {
            get {
                return ResourceManager.GetString("Day1IntroVideo_BeforeFirstInstructions", resourceCulture);
            }
        }
        
        internal static string Day1IntroVideo_OutroHeader {
            get {
                return ResourceManager.GetString("Day1IntroVideo_OutroHeader", resourceCulture);
            }
        }
        
        internal static string Day1IntroVideo_OutroInstructions {
            get {
                return ResourceManager.GetString("Day1IntroVideo_OutroInstructions", resourceCulture);
            }
        }
        
        internal static string Onboarding_Interruption_Header {
            get {
                return ResourceManager.GetString("Onboarding_Interruption_Header", resourceCulture);
            }
        }
        
        internal static string Onboarding_Interruption_Body {
            get {
                return ResourceManager.GetString("Onboarding_Interruption_Body", resourceCulture);
            }
        }
        
        internal static string Onboarding_Interruption_Next {
            get {
                return ResourceManager.GetString("Onboarding_Interruption_Next", resourceCulture);
            }
        }
        
        internal static string Dots_Memorize {
            get {
                return ResourceManager.GetString("Dots_Memorize", resourceCulture);
            }
        }
        
        internal static string Dots_Input {
            get {
                return ResourceManager.GetString("Dots_Input", resourceCulture);
            }
        }
        
        internal static string Tutorial_Simon_Start {
            get {
                return ResourceManager.GetString("Tutorial_Simon_Start", resourceCulture);
            }
        }
        
        internal static string Tutorial_Game_Title {
            get {
                return ResourceManager.GetString("Tutorial_Game_Title", resourceCulture);
            }
        }
        
        internal static string Tutorial_Dots_Text {
            get {
                return ResourceManager.GetString("Tutorial_Dots_Text", resourceCulture);
            }
        }
        
        internal static string Tutorial_Game_Resume {
            get {
                return ResourceManager.GetString("Tutorial_Game_Resume", resourceCulture);
            }
        }
        
        internal static string Tutorial_Game_Start {
            get {
                return ResourceManager.GetString("Tutorial_Game_Start", resourceCulture);
            }
        }
        
        internal static string SkipVideo {
            get {
                return ResourceManager.GetString("SkipVideo", resourceCulture);
            }
        }
        
        internal static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }
        
        internal static string SelectLanguage {
            get {
                return ResourceManager.GetString("SelectLanguage", resourceCulture);
            }
        }
        
        internal static string SelectLanguage_English {
            get {
                return ResourceManager.GetString("SelectLanguage_English", resourceCulture);
            }
        }
        
        internal static string SelectLanguage_Spanish {
            get {
                return ResourceManager.GetString("SelectLanguage_Spanish", resourceCulture);
            }
        }
        
        internal static string SelectLanguage_Swahili {
            get {
                return ResourceManager.GetString("SelectLanguage_Swahili", resourceCulture);
            }
        }
        
        internal static string SelectLanguage_ChangeLanguage {
            get {
                return ResourceManager.GetString("SelectLanguage_ChangeLanguage", resourceCulture);
            }
        }
        
        internal static string Digit_Input {
            get {
                return ResourceManager.GetString("Digit_Input", resourceCulture);
            }
        }
        
        internal static string Digit_Memorize {
            get {
                return ResourceManager.GetString("Digit_Memorize", resourceCulture);
            }
        }
        
        internal static string Tutorial_Digit_Text {
            get {
                return ResourceManager.GetString("Tutorial_Digit_Text", resourceCulture);
            }
        }
        
        internal static string LeftWithArrow {
            get {
                return ResourceManager.GetString("LeftWithArrow", resourceCulture);
            }
        }
        
        internal static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        internal static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        internal static string RightWithArrow {
            get {
                return ResourceManager.GetString("RightWithArrow", resourceCulture);
            }
        }
        
        internal static string FocusPoint_Instructions {
            get {
                return ResourceManager.GetString("FocusPoint_Instructions", resourceCulture);
            }
        }
        
        internal static string basic_Square {
            get {
                return ResourceManager.GetString("basic_Square", resourceCulture);
            }
        }
        
        internal static string basic_Circle {
            get {
                return ResourceManager.GetString("basic_Circle", resourceCulture);
            }
        }
        
        internal static string basic_Diamond {
            get {
                return ResourceManager.GetString("basic_Diamond", resourceCulture);
            }
        }
        
        internal static string basic_Star {
            get {
                return ResourceManager.GetString("basic_Star", resourceCulture);
            }
        }
        
        internal static string basic_Triangle {
            get {
                return ResourceManager.GetString("basic_Triangle", resourceCulture);
            }
        }
        
        internal static string animal_Turtle {
            get {
                return ResourceManager.GetString("animal_Turtle", resourceCulture);
            }
        }
        
        internal static string animal_Cat {
            get {
                return ResourceManager.GetString("animal_Cat", resourceCulture);
            }
        }
        
        internal static string animal_Squirrel {
            get {
                return ResourceManager.GetString("animal_Squirrel", resourceCulture);
            }
        }
        
        internal static string animal_Cow {
            get {
                return ResourceManager.GetString("animal_Cow", resourceCulture);
            }
        }
        
        internal static string animal_Rabbit {
            get {
                return ResourceManager.GetString("animal_Rabbit", resourceCulture);
            }
        }
        
        internal static string animal_Crab {
            get {
                return ResourceManager.GetString("animal_Crab", resourceCulture);
            }
        }
        
        internal static string animal_Bat {
            get {
                return ResourceManager.GetString("animal_Bat", resourceCulture);
            }
        }
        
        internal static string animal_Dog {
            get {
                return ResourceManager.GetString("animal_Dog", resourceCulture);
            }
        }
        
        internal static string animal_Ostrich {
            get {
                return ResourceManager.GetString("animal_Ostrich", resourceCulture);
            }
        }
        
        internal static string animal_Dolphin {
            get {
                return ResourceManager.GetString("animal_Dolphin", resourceCulture);
            }
        }
        
        internal static string animal_Pelican {
            get {
                return ResourceManager.GetString("animal_Pelican", resourceCulture);
            }
        }
        
        internal static string animal_Eagle {
            get {
                return ResourceManager.GetString("animal_Eagle", resourceCulture);
            }
        }
        
        internal static string animal_Penguin {
            get {
                return ResourceManager.GetString("animal_Penguin", resourceCulture);
            }
        }
        
        internal static string animal_Elephant {
            get {
                return ResourceManager.GetString("animal_Elephant", resourceCulture);
            }
        }
        
        internal static string animal_Lion {
            get {
                return ResourceManager.GetString("animal_Lion", resourceCulture);
            }
        }
        
        internal static string animal_Lobster {
            get {
                return ResourceManager.GetString("animal_Lobster", resourceCulture);
            }
        }
        
        internal static string animal_Hummingbird {
            get {
                return ResourceManager.GetString("animal_Hummingbird", resourceCulture);
            }
        }
        
        internal static string animal_Fish {
            get {
                return ResourceManager.GetString("animal_Fish", resourceCulture);
            }
        }
        
        internal static string animal_Horse {
            get {
                return ResourceManager.GetString("animal_Horse", resourceCulture);
            }
        }
        
        internal static string animal_Duck {
            get {
                return ResourceManager.GetString("animal_Duck", resourceCulture);
            }
        }
        
        internal static string animal_Giraffe {
            get {
                return ResourceManager.GetString("animal_Giraffe", resourceCulture);
            }
        }
        
        internal static string animal_Butterfly {
            get {
                return ResourceManager.GetString("animal_Butterfly", resourceCulture);
            }
        }
        
        internal static string olympics_Alpine_skiing {
            get {
                return ResourceManager.GetString("olympics_Alpine skiing", resourceCulture);
            }
        }
        
        internal static string olympics_Javelin {
            get {
                return ResourceManager.GetString("olympics_Javelin", resourceCulture);
            }
        }
        
        internal static string olympics_Bobsled {
            get {
                return ResourceManager.GetString("olympics_Bobsled", resourceCulture);
            }
        }
        
        internal static string olympics_Curling {
            get {
                return ResourceManager.GetString("olympics_Curling", resourceCulture);
            }
        }
        
        internal static string olympics_Diving {
            get {
                return ResourceManager.GetString("olympics_Diving", resourceCulture);
            }
        }
        
        internal static string olympics_Fencing {
            get {
                return ResourceManager.GetString("olympics_Fencing", resourceCulture);
            }
        }
        
        internal static string olympics_Football {
            get {
                return ResourceManager.GetString("olympics_Football", resourceCulture);
            }
        }
        
        internal static string olympics_Gymnastics {
            get {
                return ResourceManager.GetString("olympics_Gymnastics", resourceCulture);
            }
        }
        
        internal static string olympics_Luge {
            get {
                return ResourceManager.GetString("olympics_Luge", resourceCulture);
            }
        }
        
        internal static string olympics_Sailing {
            get {
                return ResourceManager.GetString("olympics_Sailing", resourceCulture);
            }
        }
        
        internal static string olympics_Ski_jumping {
            get {
                return ResourceManager.GetString("olympics_Ski jumping", resourceCulture);
            }
        }
        
        internal static string olympics_Archery {
            get {
                return ResourceManager.GetString("olympics_Archery", resourceCulture);
            }
        }
        
        internal static string olympics_Basketball {
            get {
                return ResourceManager.GetString("olympics_Basketball", resourceCulture);
            }
        }
        
        internal static string olympics_Kayaking {
            get {
                return ResourceManager.GetString("olympics_Kayaking", resourceCulture);
            }
        }
        
        internal static string olympics_Cycling {
            get {
                return ResourceManager.GetString("olympics_Cycling", resourceCulture);
            }
        }
        
        internal static string olympics_Equestrian {
            get {
                return ResourceManager.GetString("olympics_Equestrian", resourceCulture);
            }
        }
        
        internal static string olympics_Figure_skating {
            get {
                return ResourceManager.GetString("olympics_Figure skating", resourceCulture);
            }
        }
        
        internal static string olympics_Golf {
            get {
                return ResourceManager.GetString("olympics_Golf", resourceCulture);
            }
        }
        
        internal static string olympics_Ice_hockey {
            get {
                return ResourceManager.GetString("olympics_Ice hockey", resourceCulture);
            }
        }
        
        internal static string olympics_Running {
            get {
                return ResourceManager.GetString("olympics_Running", resourceCulture);
            }
        }
        
        internal static string olympics_Shooting {
            get {
                return ResourceManager.GetString("olympics_Shooting", resourceCulture);
            }
        }
        
        internal static string olympics_Snowboarding {
            get {
                return ResourceManager.GetString("olympics_Snowboarding", resourceCulture);
            }
        }
        
        internal static string olympics_Speed_skating {
            get {
                return ResourceManager.GetString("olympics_Speed skating", resourceCulture);
            }
        }
        
        internal static string olympics_Swimming {
            get {
                return ResourceManager.GetString("olympics_Swimming", resourceCulture);
            }
        }
        
        internal static string olympics_Synchronized_swimming {
            get {
                return ResourceManager.GetString("olympics_Synchronized swimming", resourceCulture);
            }
        }
        
        internal static string olympics_Tennis {
            get {
                return ResourceManager.GetString("olympics_Tennis", resourceCulture);
            }
        }
        
        internal static string olympics_Water_polo {
            get {
                return ResourceManager.GetString("olympics_Water polo", resourceCulture);
            }
        }
        
        internal static string olympics_Weightlifting {
            get {
                return ResourceManager.GetString("olympics_Weightlifting", resourceCulture);
            }
        }
        
        internal static string sites_Windmill {
            get {
                return ResourceManager.GetString("sites_Windmill", resourceCulture);
            }
        }
        
        internal static string sites_Big_Ben {
            get {
                return ResourceManager.GetString("sites_Big Ben", resourceCulture);
            }
        }
        
        internal static string sites_Chinese_Temple {
            get {
                return ResourceManager.GetString("sites_Chinese Temple", resourceCulture);
            }
        }
        
        internal static string sites_Christ_the_Redeemer {
            get {
                return ResourceManager.GetString("sites_Christ the Redeemer", resourceCulture);
            }
        }
        
        internal static string sites_Disneyland_Castle {
            get {
                return ResourceManager.GetString("sites_Disneyland Castle", resourceCulture);
            }
        }
        
        internal static string sites_Mount_Rushmore {
            get {
                return ResourceManager.GetString("sites_Mount Rushmore", resourceCulture);
            }
        }
        
        internal static string sites_St_Basil_s_Cathedral {
            get {
                return ResourceManager.GetString("sites_St Basil's Cathedral", resourceCulture);
            }
        }
        
        internal static string sites_The_Arc_de_Triomphe {
            get {
                return ResourceManager.GetString("sites_The Arc de Triomphe", resourceCulture);
            }
        }
        
        internal static string sites_The_Basilica_of_the_Sacred_Heart {
            get {
                return ResourceManager.GetString("sites_The Basilica of the Sacred Heart", resourceCulture);
            }
        }
        
        internal static string sites_The_Blue_Mosque {
            get {
                return ResourceManager.GetString("sites_The Blue Mosque", resourceCulture);
            }
        }
        
        internal static string sites_The_Brandenburg_Gate {
            get {
                return ResourceManager.GetString("sites_The Brandenburg Gate", resourceCulture);
            }
        }
        
        internal static string sites_The_Burj_Al_Arab {
            get {
                return ResourceManager.GetString("sites_The Burj Al Arab", resourceCulture);
            }
        }
        
        internal static string sites_U_S__Capitol_Building {
            get {
                return ResourceManager.GetString("sites_U.S. Capitol Building", resourceCulture);
            }
        }
        
        internal static string sites_The_Colosseum {
            get {
                return ResourceManager.GetString("sites_The Colosseum", resourceCulture);
            }
        }
        
        internal static string sites_The_Eiffel_Tower {
            get {
                return ResourceManager.GetString("sites_The Eiffel Tower", resourceCulture);
            }
        }
        
        internal static string sites_The_Empire_State_Building {
            get {
                return ResourceManager.GetString("sites_The Empire State Building", resourceCulture);
            }
        }
        
        internal static string sites_The_Great_Buddha_of_Kamakura {
            get {
                return ResourceManager.GetString("sites_The Great Buddha of Kamakura", resourceCulture);
            }
        }
        
        internal static string sites_The_Great_Wall_of_China {
            get {
                return ResourceManager.GetString("sites_The Great Wall of China", resourceCulture);
            }
        }
        
        internal static string sites_The_Hollywood_Sign {
            get {
                return ResourceManager.GetString("sites_The Hollywood Sign", resourceCulture);
            }
        }
        
        internal static string sites_The_Leaning_Tower_of_Pisa {
            get {
                return ResourceManager.GetString("sites_The Leaning Tower of Pisa", resourceCulture);
            }
        }
        
        internal static string sites_The_Milan_Cathedral {
            get {
                return ResourceManager.GetString("sites_The Milan Cathedral", resourceCulture);
            }
        }
        
        internal static string sites_The_Moai_Statues_of_Easter_Island {
            get {
                return ResourceManager.GetString("sites_The Moai Statues of Easter Island", resourceCulture);
            }
        }
        
        internal static string sites_The_Raising_of_the_Flag_on_Iwo_Jima {
            get {
                return ResourceManager.GetString("sites_The Raising of the Flag on Iwo Jima", resourceCulture);
            }
        }
        
        internal static string sites_The_Sagrada_Familia {
            get {
                return ResourceManager.GetString("sites_The Sagrada Familia", resourceCulture);
            }
        }
        
        internal static string sites_The_Space_Needle {
            get {
                return ResourceManager.GetString("sites_The Space Needle", resourceCulture);
            }
        }
        
        internal static string sites_The_Statue_of_David {
            get {
                return ResourceManager.GetString("sites_The Statue of David", resourceCulture);
            }
        }
        
        internal static string sites_The_Statue_of_Liberty {
            get {
                return ResourceManager.GetString("sites_The Statue of Liberty", resourceCulture);
            }
        }
        
        internal static string sites_The_Sydney_Opera_House {
            get {
                return ResourceManager.GetString("sites_The Sydney Opera House", resourceCulture);
            }
        }
        
        internal static string sites_The_Taipei_101_Tower {
            get {
                return ResourceManager.GetString("sites_The Taipei 101 Tower", resourceCulture);
            }
        }
        
        internal static string sites_The_Taj_Mahal {
            get {
                return ResourceManager.GetString("sites_The Taj Mahal", resourceCulture);
            }
        }
        
        internal static string sites_The_Temple_at_Ankor_Watt {
            get {
                return ResourceManager.GetString("sites_The Temple at Ankor Watt", resourceCulture);
            }
        }
        
        internal static string sites_The_Temple_of_Apollo {
            get {
                return ResourceManager.GetString("sites_The Temple of Apollo", resourceCulture);
            }
        }
        
        internal static string sites_The_Tokyo_Tower {
            get {
                return ResourceManager.GetString("sites_The Tokyo Tower", resourceCulture);
            }
        }
        
        internal static string sites_The_Toronto_CN_Tower {
            get {
                return ResourceManager.GetString("sites_The Toronto CN Tower", resourceCulture);
            }
        }
        
        internal static string sites_The_White_House {
            get {
                return ResourceManager.GetString("sites_The White House", resourceCulture);
            }
        }
        
        internal static string sites_Buckingham_Palace {
            get {
                return ResourceManager.GetString("sites_Buckingham Palace", resourceCulture);
            }
        }
        
        internal static string sites_El_Castillo_Pyramid {
            get {
                return ResourceManager.GetString("sites_El Castillo Pyramid", resourceCulture);
            }
        }
        
        internal static string sites_Golden_Gate_Bridge {
            get {
                return ResourceManager.GetString("sites_Golden Gate Bridge", resourceCulture);
            }
        }
        
        internal static string sites_Grand_Canyon {
            get {
                return ResourceManager.GetString("sites_Grand Canyon", resourceCulture);
            }
        }
        
        internal static string sites_Hogwarts_Castle {
            get {
                return ResourceManager.GetString("sites_Hogwarts Castle", resourceCulture);
            }
        }
        
        internal static string sites_Kilamanjaro {
            get {
                return ResourceManager.GetString("sites_Kilamanjaro", resourceCulture);
            }
        }
        
        internal static string sites_Machu_Picchu {
            get {
                return ResourceManager.GetString("sites_Machu Picchu", resourceCulture);
            }
        }
        
        internal static string sites_Minas_Tirith {
            get {
                return ResourceManager.GetString("sites_Minas Tirith", resourceCulture);
            }
        }
        
        internal static string sites_Old_Faithful_Geyser {
            get {
                return ResourceManager.GetString("sites_Old Faithful Geyser", resourceCulture);
            }
        }
        
        internal static string sites_Palace_in_St__Petersburg {
            get {
                return ResourceManager.GetString("sites_Palace in St. Petersburg", resourceCulture);
            }
        }
        
        internal static string sites_Panama_Canal {
            get {
                return ResourceManager.GetString("sites_Panama Canal", resourceCulture);
            }
        }
        
        internal static string sites_Pyramid_of_Giza {
            get {
                return ResourceManager.GetString("sites_Pyramid of Giza", resourceCulture);
            }
        }
        
        internal static string sites_Sphinx {
            get {
                return ResourceManager.GetString("sites_Sphinx", resourceCulture);
            }
        }
        
        internal static string sites_Stonehenge {
            get {
                return ResourceManager.GetString("sites_Stonehenge", resourceCulture);
            }
        }
        
        internal static string sites_The_Flatirons {
            get {
                return ResourceManager.GetString("sites_The Flatirons", resourceCulture);
            }
        }
        
        internal static string sites_The_Millenium_Falcon {
            get {
                return ResourceManager.GetString("sites_The Millenium Falcon", resourceCulture);
            }
        }
        
        internal static string sites_The_Thinker {
            get {
                return ResourceManager.GetString("sites_The Thinker", resourceCulture);
            }
        }
        
        internal static string sites_Washington_Monument {
            get {
                return ResourceManager.GetString("sites_Washington Monument", resourceCulture);
            }
        }
        
        internal static string animal_Beaver {
            get {
                return ResourceManager.GetString("animal_Beaver", resourceCulture);
            }
        }
        
        internal static string animal_Whale {
            get {
                return ResourceManager.GetString("animal_Whale", resourceCulture);
            }
        }
        
        internal static string animal_Turkey {
            get {
                return ResourceManager.GetString("animal_Turkey", resourceCulture);
            }
        }
        
        internal static string animal_Chicken {
            get {
                return ResourceManager.GetString("animal_Chicken", resourceCulture);
            }
        }
        
        internal static string animal_Ibex {
            get {
                return ResourceManager.GetString("animal_Ibex", resourceCulture);
            }
        }
        
        internal static string animal_Jaguar {
            get {
                return ResourceManager.GetString("animal_Jaguar", resourceCulture);
            }
        }
        
        internal static string animal_Alligator {
            get {
                return ResourceManager.GetString("animal_Alligator", resourceCulture);
            }
        }
        
        internal static string animal_Anteater {
            get {
                return ResourceManager.GetString("animal_Anteater", resourceCulture);
            }
        }
        
        internal static string animal_Ape {
            get {
                return ResourceManager.GetString("animal_Ape", resourceCulture);
            }
        }
        
        internal static string animal_Bear {
            get {
                return ResourceManager.GetString("animal_Bear", resourceCulture);
            }
        }
        
        internal static string animal_Beetle {
            get {
                return ResourceManager.GetString("animal_Beetle", resourceCulture);
            }
        }
        
        internal static string animal_Buffalo {
            get {
                return ResourceManager.GetString("animal_Buffalo", resourceCulture);
            }
        }
        
        internal static string animal_Flamingo {
            get {
                return ResourceManager.GetString("animal_Flamingo", resourceCulture);
            }
        }
        
        internal static string animal_Shark {
            get {
                return ResourceManager.GetString("animal_Shark", resourceCulture);
            }
        }
        
        internal static string animal_Goose {
            get {
                return ResourceManager.GetString("animal_Goose", resourceCulture);
            }
        }
        
        internal static string animal_Mountain_goat {
            get {
                return ResourceManager.GetString("animal_Mountain goat", resourceCulture);
            }
        }
        
        internal static string animal_Cobra {
            get {
                return ResourceManager.GetString("animal_Cobra", resourceCulture);
            }
        }
        
        internal static string animal_Gecko {
            get {
                return ResourceManager.GetString("animal_Gecko", resourceCulture);
            }
        }
        
        internal static string animal_Hippopotamus {
            get {
                return ResourceManager.GetString("animal_Hippopotamus", resourceCulture);
            }
        }
        
        internal static string animal_Parrot {
            get {
                return ResourceManager.GetString("animal_Parrot", resourceCulture);
            }
        }
        
        internal static string animal_Quail {
            get {
                return ResourceManager.GetString("animal_Quail", resourceCulture);
            }
        }
        
        internal static string animal_Reindeer {
            get {
                return ResourceManager.GetString("animal_Reindeer", resourceCulture);
            }
        }
        
        internal static string animal_Shrimp {
            get {
                return ResourceManager.GetString("animal_Shrimp", resourceCulture);
            }
        }
    }
}
