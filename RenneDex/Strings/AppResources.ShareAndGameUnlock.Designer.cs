namespace RenneDex.Strings {
    internal partial class AppResources {
        
        internal static string Bladder_Program_Locked_Plural {
            get {
                return ResourceManager.GetString("Bladder_Program_Locked_Plural", resourceCulture);
            }
        }
        
        internal static string Share_Title {
            get {
                return ResourceManager.GetString("Share_Title", resourceCulture);
            }
        }
        
        internal static string Share_Copy {
            get {
                return ResourceManager.GetString("Share_Copy", resourceCulture);
            }
        }
        
        internal static string Share_Share {
            get {
                return ResourceManager.GetString("Share_Share", resourceCulture);
            }
        }
        
        internal static string Share_Unavailable {
            get {
                return ResourceManager.GetString("Share_Unavailable", resourceCulture);
            }
        }
        
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        internal static string MainMenu_GameSettings {
            get {
                return ResourceManager.GetString("MainMenu_GameSettings", resourceCulture);
            }
        }
        
        internal static string Settings_SetGameDifficultyTo {
            get {
                return ResourceManager.GetString("Settings_SetGameDifficultyTo", resourceCulture);
            }
        }
        
        internal static string Settings_Timer_SetTimerTo {
            get {
                return ResourceManager.GetString("Settings_Timer_SetTimerTo", resourceCulture);
            }
        }
        
        internal static string CategoryListView_Card_Description {
            get {
                return ResourceManager.GetString("CategoryListView_Card_Description", resourceCulture);
            }
        }
        
        internal static string Category_Title {
            get {
                return ResourceManager.GetString("Category_Title", resourceCulture);
            }
        }
        
        internal static string GamePicker_Available {
            get {
                return ResourceManager.GetString("GamePicker_Available", resourceCulture);
            }
        }
        
        internal static string GamePicker_Locked {
            get {
                return ResourceManager.GetString("GamePicker_Locked", resourceCulture);
            }
        }
        
        internal static string GamePicker_LockedInfo {
            get {
                return ResourceManager.GetString("GamePicker_LockedInfo", resourceCulture);
            }
        }
        
        internal static string Category_New {
            get {
                return ResourceManager.GetString("Category_New", resourceCulture);
            }
        }
        
        internal static string Game_Unlock_Body {
            get {
                return ResourceManager.GetString("Game_Unlock_Body", resourceCulture);
            }
        }
        
        internal static string Game_Unlock_Ok {
            get {
                return ResourceManager.GetString("Game_Unlock_Ok", resourceCulture);
            }
        }
        
        internal static string Game_Unlock_Title {
            get {
                return ResourceManager.GetString("Game_Unlock_Title", resourceCulture);
            }
        }
        
        internal static string DailyReminders_On {
            get {
                return ResourceManager.GetString("DailyReminders_On", resourceCulture);
            }
        }
        
        internal static string Notifications_General {
            get {
                return ResourceManager.GetString("Notifications_General", resourceCulture);
            }
        }
        
        internal static string Notifications_SubscriptionDescription {
            get {
                return ResourceManager.GetString("Notifications_SubscriptionDescription", resourceCulture);
            }
        }
        
        internal static string Notifications_SettingsRequired {
            get {
                return ResourceManager.GetString("Notifications_SettingsRequired", resourceCulture);
            }
        }
        
        internal static string Notifications_GoToSettings {
            get {
                return ResourceManager.GetString("Notifications_GoToSettings", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_TrainingPrompt_Body {
            get {
                return ResourceManager.GetString("Bladder_Education_TrainingPrompt_Body", resourceCulture);
            }
        }
        
        internal static string Bladder_Education_TrainingPrompt_Link {
            get {
                return ResourceManager.GetString("Bladder_Education_TrainingPrompt_Link", resourceCulture);
            }
        }
        
        internal static string EasierHint_Body {
            get {
                return ResourceManager.GetString("EasierHint_Body", resourceCulture);
            }
        }
        
        internal static string HarderHint_Body {
            get {
                return ResourceManager.GetString("HarderHint_Body", resourceCulture);
            }
        }
        
        internal static string Exercise_AdjustDifficulty {
            get {
                return ResourceManager.GetString("Exercise_AdjustDifficulty", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_HighScore {
            get {
                return ResourceManager.GetString("ExerciseComplete_HighScore", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_NotFavorite {
            get {
                return ResourceManager.GetString("ExerciseComplete_NotFavorite", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_Favorite {
            get {
                return ResourceManager.GetString("ExerciseComplete_Favorite", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_ExerciseCount {
            get {
                return ResourceManager.GetString("ExerciseComplete_ExerciseCount", resourceCulture);
            }
        }
        
        internal static string ExerciseComplete_NewHighScore {
            get {
                return ResourceManager.GetString("ExerciseComplete_NewHighScore", resourceCulture);
            }
        }
    }
}
