namespace RenneDex.Strings {
    internal partial class AppResources {

        internal static string Bladder_HowItWorks_H1 {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_H1", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_B1_Male {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_B1_Male", resourceCulture);
            }
        }

        internal static string Bladder_HowItWorks_B1_Female {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_B1_Female", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_H2 {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_H2", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_H2a {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_H2a", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_B2_Male {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_B2_Male", resourceCulture);
            }
        }

        internal static string Bladder_HowItWorks_B2_Female {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_B2_Female", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_H3 {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_H3", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_B3 {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_B3", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_Tip {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_Tip", resourceCulture);
            }
        }
        
        internal static string Bladder_HowItWorks_Title {
            get {
                return ResourceManager.GetString("Bladder_HowItWorks_Title", resourceCulture);
            }
        }
        
        internal static string GotItFeedback_Heading {
            get {
                return ResourceManager.GetString("GotItFeedback_Heading", resourceCulture);
            }
        }
        
        internal static string GotItFeedback_Thanks {
            get {
                return ResourceManager.GetString("GotItFeedback_Thanks", resourceCulture);
            }
        }
        
        internal static string GotItFeedback_FinishSetupMessage {
            get {
                return ResourceManager.GetString("GotItFeedback_FinishSetupMessage", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Header {
            get {
                return ResourceManager.GetString("Bladder_Training_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Up {
            get {
                return ResourceManager.GetString("Bladder_Training_Up", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Down {
            get {
                return ResourceManager.GetString("Bladder_Training_Down", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Primer_Positions {
            get {
                return ResourceManager.GetString("Bladder_Training_Primer_Positions", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Primer_Exercise {
            get {
                return ResourceManager.GetString("Bladder_Training_Primer_Exercise", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Resume {
            get {
                return ResourceManager.GetString("Bladder_Training_Resume", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Pause {
            get {
                return ResourceManager.GetString("Bladder_Training_Pause", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Intro_Header {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Intro_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Intro_Body {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Intro_Body", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Title {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Title", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step1_Male {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step1_Male", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step1_Female {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step1_Female", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step2 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step2", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step3 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step3", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step4_Male {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step4_Male", resourceCulture);
            }
        }

        internal static string Bladder_FirstTimeInstructions_Step4_Female {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step4_Female", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step5 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step5", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Prompt {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Prompt", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step6 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step6", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step6_SubHeader {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step6_SubHeader", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step7_Male {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step7_Male", resourceCulture);
            }
        }

        internal static string Bladder_FirstTimeInstructions_Step7_Female {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step7_Female", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step8 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step8", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step8_SubHeader {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step8_SubHeader", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Step9 {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Step9", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Outro_Header_Felt {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Outro_Header_Felt", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Outro_Body_Felt {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Outro_Body_Felt", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Outro_Header_NotFelt {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Outro_Header_NotFelt", resourceCulture);
            }
        }
        
        internal static string Bladder_FirstTimeInstructions_Outro_Body_NotFelt {
            get {
                return ResourceManager.GetString("Bladder_FirstTimeInstructions_Outro_Body_NotFelt", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTab_Start {
            get {
                return ResourceManager.GetString("Bladder_TrainingTab_Start", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTab_IntroToPelvicFloorTraining {
            get {
                return ResourceManager.GetString("Bladder_TrainingTab_IntroToPelvicFloorTraining", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTab_InstructionsDuration {
            get {
                return ResourceManager.GetString("Bladder_TrainingTab_InstructionsDuration", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTan_FirstTrainingDuration {
            get {
                return ResourceManager.GetString("Bladder_TrainingTan_FirstTrainingDuration", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTab_GiveItATry {
            get {
                return ResourceManager.GetString("Bladder_TrainingTab_GiveItATry", resourceCulture);
            }
        }
        
        internal static string Bladder_TrainingTab_FindingYourPelvicFloor {
            get {
                return ResourceManager.GetString("Bladder_TrainingTab_FindingYourPelvicFloor", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Complete_Header {
            get {
                return ResourceManager.GetString("Bladder_Training_Complete_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Complete_Body {
            get {
                return ResourceManager.GetString("Bladder_Training_Complete_Body", resourceCulture);
            }
        }
        
        internal static string Bladder_Reminders {
            get {
                return ResourceManager.GetString("Bladder_Reminders", resourceCulture);
            }
        }
        
        internal static string Bladder_Reminders_Toggle_Title {
            get {
                return ResourceManager.GetString("Bladder_Reminders_Toggle_Title", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Exit_Title {
            get {
                return ResourceManager.GetString("Bladder_Training_Exit_Title", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Exit_Body {
            get {
                return ResourceManager.GetString("Bladder_Training_Exit_Body", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Exit_Confirm {
            get {
                return ResourceManager.GetString("Bladder_Training_Exit_Confirm", resourceCulture);
            }
        }
        
        internal static string Bladder_Training_Exit_Cancel {
            get {
                return ResourceManager.GetString("Bladder_Training_Exit_Cancel", resourceCulture);
            }
        }
        
        internal static string Bladder_Lesson_Description {
            get {
                return ResourceManager.GetString("Bladder_Lesson_Description", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_Quiz_Header {
            get {
                return ResourceManager.GetString("Bladder_Activity_Quiz_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_Quiz_Description {
            get {
                return ResourceManager.GetString("Bladder_Activity_Quiz_Description", resourceCulture);
            }
        }
        
        internal static string Challenge {
            get {
                return ResourceManager.GetString("Challenge", resourceCulture);
            }
        }
        
        internal static string The_Challenge {
            get {
                return ResourceManager.GetString("The_Challenge", resourceCulture);
            }
        }
        
        internal static string ChallengePrimer_Congratulations {
            get {
                return ResourceManager.GetString("ChallengePrimer_Congratulations", resourceCulture);
            }
        }
        
        internal static string ChallengePrimer_TryAChange {
            get {
                return ResourceManager.GetString("ChallengePrimer_TryAChange", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_Challenge_Header {
            get {
                return ResourceManager.GetString("Bladder_Activity_Challenge_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_Challenge_Description {
            get {
                return ResourceManager.GetString("Bladder_Activity_Challenge_Description", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_ChallengePost_Header {
            get {
                return ResourceManager.GetString("Bladder_Activity_ChallengePost_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_ChallengePost_Description {
            get {
                return ResourceManager.GetString("Bladder_Activity_ChallengePost_Description", resourceCulture);
            }
        }
        
        internal static string Bladder_Activity_ChallengePost_Locked {
            get {
                return ResourceManager.GetString("Bladder_Activity_ChallengePost_Locked", resourceCulture);
            }
        }
        
        internal static string Bladder_Challenge_Decline_Header {
            get {
                return ResourceManager.GetString("Bladder_Challenge_Decline_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Challenge_Decline_Description {
            get {
                return ResourceManager.GetString("Bladder_Challenge_Decline_Description", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_Header_BladderIrritants {
            get {
                return ResourceManager.GetString("EducationCourseHub_Header_BladderIrritants", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_PartsSummary {
            get {
                return ResourceManager.GetString("EducationCourseHub_PartsSummary", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_DetailedSummary_BladderIrritants {
            get {
                return ResourceManager.GetString("EducationCourseHub_DetailedSummary_BladderIrritants", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_Header_Hydration {
            get {
                return ResourceManager.GetString("EducationCourseHub_Header_Hydration", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_DetailedSummary_Hydration {
            get {
                return ResourceManager.GetString("EducationCourseHub_DetailedSummary_Hydration", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_WhatYoullLearn {
            get {
                return ResourceManager.GetString("EducationCourseHub_WhatYoullLearn", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_Header_EmptyingYourBladder {
            get {
                return ResourceManager.GetString("EducationCourseHub_Header_EmptyingYourBladder", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_DetailedSummary_EmptyingYourBladder {
            get {
                return ResourceManager.GetString("EducationCourseHub_DetailedSummary_EmptyingYourBladder", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_Header_NightTimePeeing {
            get {
                return ResourceManager.GetString("EducationCourseHub_Header_NightTimePeeing", resourceCulture);
            }
        }
        
        internal static string EducationCourseHub_DetailedSummary_NightTimePeeing {
            get {
                return ResourceManager.GetString("EducationCourseHub_DetailedSummary_NightTimePeeing", resourceCulture);
            }
        }
        
        internal static string Submit {
            get {
                return ResourceManager.GetString("Submit", resourceCulture);
            }
        }
        
        internal static string BiLesson2TestKnowledge_Title {
            get {
                return ResourceManager.GetString("BiLesson2TestKnowledge_Title", resourceCulture);
            }
        }
        
        internal static string BiLesson2TestKnowledge_Question {
            get {
                return ResourceManager.GetString("BiLesson2TestKnowledge_Question", resourceCulture);
            }
        }
        
        internal static string BiLesson2TestKnowledge_CorrectDescription {
            get {
                return ResourceManager.GetString("BiLesson2TestKnowledge_CorrectDescription", resourceCulture);
            }
        }
        
        internal static string Bladder_NotQuiteExclamation {
            get {
                return ResourceManager.GetString("Bladder_NotQuiteExclamation", resourceCulture);
            }
        }
        
        internal static string BiLesson2TestKnowledge_IncorrectDescription {
            get {
                return ResourceManager.GetString("BiLesson2TestKnowledge_IncorrectDescription", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_Coffee {
            get {
                return ResourceManager.GetString("BladderIrritant_Coffee", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_Tea {
            get {
                return ResourceManager.GetString("BladderIrritant_Tea", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_Alcohol {
            get {
                return ResourceManager.GetString("BladderIrritant_Alcohol", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_Soda {
            get {
                return ResourceManager.GetString("BladderIrritant_Soda", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_CarbonatedBeverages {
            get {
                return ResourceManager.GetString("BladderIrritant_CarbonatedBeverages", resourceCulture);
            }
        }
        
        internal static string BladderIrritant_ArtificialSweeteners {
            get {
                return ResourceManager.GetString("BladderIrritant_ArtificialSweeteners", resourceCulture);
            }
        }
        
        internal static string Answer_AllOfTheAbove {
            get {
                return ResourceManager.GetString("Answer_AllOfTheAbove", resourceCulture);
            }
        }
        
        internal static string Bladder_CorrectExclamation {
            get {
                return ResourceManager.GetString("Bladder_CorrectExclamation", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_Title {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_Title", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_Header {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_Header", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_ToolTip {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_ToolTip", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_Clear {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_Clear", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_PaleYellow {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_PaleYellow", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_Yellow {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_Yellow", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_Amber {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_Amber", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_BurntOrange {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_BurntOrange", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_NeedMoreWater {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_NeedMoreWater", resourceCulture);
            }
        }
        
        internal static string CustomHydration_UrineCheck_OptimalHydration {
            get {
                return ResourceManager.GetString("CustomHydration_UrineCheck_OptimalHydration", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_Header {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_Header", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_SubHeader1 {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_SubHeader1", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_SubHeader2 {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_SubHeader2", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_Once {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_Once", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_OnceInfo {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_OnceInfo", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_Twice {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_Twice", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_TwiceInfo {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_TwiceInfo", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_Thrice {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_Thrice", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_Normal_ThriceInfo {
            get {
                return ResourceManager.GetString("CustomNighttime_Normal_ThriceInfo", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Header {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Header", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Body {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Body", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Header {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Header", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body_Worse1 {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body_Worse1", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body_Worse2 {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body_Worse2", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body_Worse3 {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body_Worse3", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body_Worse4 {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body_Worse4", resourceCulture);
            }
        }
        
        internal static string BladderAssessment_FollowUp_Outro_Body_Worse5 {
            get {
                return ResourceManager.GetString("BladderAssessment_FollowUp_Outro_Body_Worse5", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_Alcohol {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_Alcohol", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_Coffee {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_Coffee", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_ArtificialSweeteners {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_ArtificialSweeteners", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_CarbonatedBeverages {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_CarbonatedBeverages", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_Tea {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_Tea", resourceCulture);
            }
        }
        
        internal static string BladderIrritantChallenge_Soda {
            get {
                return ResourceManager.GetString("BladderIrritantChallenge_Soda", resourceCulture);
            }
        }
        
        internal static string BiChallenge_Question {
            get {
                return ResourceManager.GetString("BiChallenge_Question", resourceCulture);
            }
        }
        
        internal static string CheckInPrimer_Title {
            get {
                return ResourceManager.GetString("CheckInPrimer_Title", resourceCulture);
            }
        }
        
        internal static string CheckInPrimer_Body {
            get {
                return ResourceManager.GetString("CheckInPrimer_Body", resourceCulture);
            }
        }
        
        internal static string Challenge_Checkin {
            get {
                return ResourceManager.GetString("Challenge_Checkin", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_CompletedCourses {
            get {
                return ResourceManager.GetString("Bladder_Education_CompletedCourses", resourceCulture);
            }
        }
        
        internal static string Bladder_New {
            get {
                return ResourceManager.GetString("Bladder_New", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_1_H {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_1_H", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_1_B {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_1_B", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_H {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_H", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_H1 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_H1", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_B1 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_B1", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_H2 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_H2", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_B2 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_B2", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_H3 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_H3", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_2_B3 {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_2_B3", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_3_H {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_3_H", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_3_B {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_3_B", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_4_H {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_4_H", resourceCulture);
            }
        }
        
        internal static string Bladder_Resources_TalkToDoctor_4_B {
            get {
                return ResourceManager.GetString("Bladder_Resources_TalkToDoctor_4_B", resourceCulture);
            }
        }
        
        internal static string Challenge_CheckIn_Better {
            get {
                return ResourceManager.GetString("Challenge_CheckIn_Better", resourceCulture);
            }
        }
        
        internal static string Challenge_CheckIn_Same {
            get {
                return ResourceManager.GetString("Challenge_CheckIn_Same", resourceCulture);
            }
        }
        
        internal static string Challenge_CheckIn_Worse {
            get {
                return ResourceManager.GetString("Challenge_CheckIn_Worse", resourceCulture);
            }
        }
        
        internal static string Challenge_CheckIn_Forgot {
            get {
                return ResourceManager.GetString("Challenge_CheckIn_Forgot", resourceCulture);
            }
        }
        
        internal static string Bladder_WhatNext_Title {
            get {
                return ResourceManager.GetString("Bladder_WhatNext_Title", resourceCulture);
            }
        }
        
        internal static string QuizPrimer_Title {
            get {
                return ResourceManager.GetString("QuizPrimer_Title", resourceCulture);
            }
        }
        
        internal static string QuizPrimer_Body {
            get {
                return ResourceManager.GetString("QuizPrimer_Body", resourceCulture);
            }
        }
        
        internal static string Bladder_Quiz_Complete_Header {
            get {
                return ResourceManager.GetString("Bladder_Quiz_Complete_Header", resourceCulture);
            }
        }
        
        internal static string Bladder_Quiz_Body_100 {
            get {
                return ResourceManager.GetString("Bladder_Quiz_Body_100", resourceCulture);
            }
        }
        
        internal static string Bladder_Quiz_Body_Miss {
            get {
                return ResourceManager.GetString("Bladder_Quiz_Body_Miss", resourceCulture);
            }
        }
        
        internal static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        internal static string Bladder_Quiz_Complete_ScoreHeader {
            get {
                return ResourceManager.GetString("Bladder_Quiz_Complete_ScoreHeader", resourceCulture);
            }
        }
        
        internal static string MainMenu_BladderSettings {
            get {
                return ResourceManager.GetString("MainMenu_BladderSettings", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_Header {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_Header", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption1 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption1", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption2 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption2", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption3 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption3", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption4 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption4", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption5 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption5", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_CheckOption6 {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_CheckOption6", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_Wow {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_Wow", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_Great {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_Great", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_WowBody {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_WowBody", resourceCulture);
            }
        }
        
        internal static string CustomNighttime_ImproveSleep_GreatBody {
            get {
                return ResourceManager.GetString("CustomNighttime_ImproveSleep_GreatBody", resourceCulture);
            }
        }
        
        internal static string Generic_RemindersPrimer_Explanation {
            get {
                return ResourceManager.GetString("Generic_RemindersPrimer_Explanation", resourceCulture);
            }
        }
        
        internal static string Generic_RemindersPrimer_Prompt {
            get {
                return ResourceManager.GetString("Generic_RemindersPrimer_Prompt", resourceCulture);
            }
        }
        
        internal static string Generic_Reminders_Toggle_Title {
            get {
                return ResourceManager.GetString("Generic_Reminders_Toggle_Title", resourceCulture);
            }
        }
        
        internal static string Bladder_Program_Locked {
            get {
                return ResourceManager.GetString("Bladder_Program_Locked", resourceCulture);
            }
        }
    }
}
