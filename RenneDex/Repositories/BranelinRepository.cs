/*
 * Keeps the app's local data in a SQLite file, covering settings, per-user preferences, dual tasks
 * with their cognitive trivia items, SVG cards and shape keys, game saves, animations and feature
 * flags. The connection is opened lazily: most methods first await CreateConnection, which opens
 * the platform database file, creates the tables, and on the first launch of a build copies
 * reference tables from a bundled Upgrade.db when that copy has a higher version. If opening or
 * upgrading fails, the database file is deleted and rebuilt once. Login details are kept in
 * SecureStorage rather than as a table row, and preferences are keyed by user id and created with
 * defaults when they are missing.
 */
using RenneDex.DataAccess.Services;
using RenneDex.Models;
using RenneDex.Models.DB;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using RenneDex.Strings;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Preferences = RenneDex.Models.DB.Preferences;
using Xamarin.Forms;

namespace RenneDex.Repositories
{
    public class BranelinRepository : IRepository
    {
        /// <summary>
        /// Stays null until CreateConnection assigns it. DeleteMeAsync sets it back to null, so the
        /// next repository call reopens the file and recreates it.
        /// </summary>
        private SQLiteAsyncConnection _connection;
        private readonly AppTracking.IDebugService _debugService;

        /// <summary>
        /// An injected connection is used as given, because CreateConnection only acts while
        /// _connection is null. debugService may be null, and every tracking call guards it with ?.
        /// </summary>
        public BranelinRepository(SQLiteAsyncConnection conn = null, AppTracking.IDebugService debugService = null)
        {
            if (conn != null)
                _connection = conn;
            _debugService = debugService;
        }

        /// <summary>
        /// Runs only while no connection exists. On iOS the file goes in Library next to Documents,
        /// and on Android in the ApplicationData folder. An exception from ConnectAndCreate,
        /// including one rethrown by UpgradeDb, leads to a single delete-and-recreate attempt.
        /// </summary>
        private async Task CreateConnection()
        {
            if (_connection == null)
            {
                var tryAgain = false;
                var databasePath = "";

                try
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            databasePath = System.IO.Path.Combine(docFolder, "..", "Library", "Branelin.db");
                            break;
                        case Device.Android:
                            var personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            databasePath = System.IO.Path.Combine(personalFolder, "Branelin.db");
                            break;
                    }
                    await ConnectAndCreate(databasePath);
                }
                catch (Exception ex)
                {
                    // The first failure is logged with the path and the current user id, then
                    // handled by the retry block below.
                    tryAgain = true;
                    var dataCache = AutoFacResolver.Resolve<IDataCache>();
                    _debugService?.TrackEvent("DB Issue", new Dictionary<string, string> { { "CreateConnFailed", $"Path {databasePath}" }, { "Exception", ex.Message }, { "UserID", dataCache?.Me?.Id } });
                }
                if (tryAgain)
                {
                    try
                    {
                        // Lets try deleting the db and create again
                        if (System.IO.File.Exists(databasePath))
                            System.IO.File.Delete(databasePath);
                        // Opens with ReadWrite and Create explicitly and passes false below, so
                        // ConnectAndCreate keeps this connection instead of opening another one.
                        _connection = new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                        await ConnectAndCreate(databasePath, false);
                    }
                    catch (Exception ex)
                    {
                        var dataCache = AutoFacResolver.Resolve<IDataCache>();
                        _debugService?.TrackEvent("DB Issue", new Dictionary<string, string> { { "CreateConnFailed (x2)", $"Path {databasePath}" }, { "Exception", ex.Message }, { "UserID", dataCache?.Me?.Id } });
                        // A second failure is logged but not rethrown, so the caller carries on
                        // past CreateConnection without seeing an exception.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates each table if it is not already there. createConnection false means a connection
        /// the caller has already opened is used.
        /// </summary>
        private async Task ConnectAndCreate(string dbPath, bool createConnection = true)
        {
            if (createConnection)
                _connection = new SQLiteAsyncConnection(dbPath);

            await _connection.CreateTableAsync<Settings>();
            await _connection.CreateTableAsync<Preferences>();
            await _connection.CreateTableAsync<BranelinAnimations>();
            await _connection.CreateTableAsync<DualTasksWithContent>();
            await _connection.CreateTableAsync<CognitiveTriviaItemModel>();
            await _connection.CreateTableAsync<CognitiveSVGs>();
            await _connection.CreateTableAsync<CognitiveShapeKeys>();
            await _connection.CreateTableAsync<GameSaves>();
            await _connection.CreateTableAsync<VersionTable>();
            await _connection.CreateTableAsync<BranelinFeatures>();

            // The bundled reference data is compared only on the first launch of a new build. On
            // every other launch UpgradeDb only deletes Upgrade.db.
            if (VersionTracking.IsFirstLaunchForCurrentBuild)
                await UpgradeDb(true);
            else
                await UpgradeDb(false);
        }

        /// <summary>
        /// Finds Upgrade.db using the same platform rules as the main file. When attemptUpgrade is
        /// set, it replaces the reference tables from that file if its version is newer.
        /// </summary>
        private async Task UpgradeDb(bool attemptUpgrade)
        {
            var databasePath = "";
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    databasePath = System.IO.Path.Combine(docFolder, "..", "Library", "Upgrade.db");
                    break;
                case Device.Android:
                    var personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    databasePath = System.IO.Path.Combine(personalFolder, "Upgrade.db");
                    break;
            }

            if (attemptUpgrade)
            {
                SQLiteAsyncConnection prePopConnection = null;
                try
                {
                    // The bundled file is opened read-only, and the finally block below always
                    // closes it.
                    prePopConnection = new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadOnly);
                    var bUpgrade = false;
                    var existingVersion = await _connection.Table<VersionTable>().FirstOrDefaultAsync();
                    var newVersion = await prePopConnection.Table<VersionTable>().FirstOrDefaultAsync();

                    // An upgrade needs both version rows present and the existing one strictly
                    // lower. For example, existing 3 and bundled 4 upgrades; 4 and 4 does not; a
                    // missing existing row gives null and blocks the upgrade even when the bundled
                    // version is 4.
                    if ((existingVersion?.Version ?? 0) < (newVersion?.Version ?? 0) && (existingVersion != null && newVersion != null))
                        bUpgrade = true;

                    // Only the animation, SVG, shape-key and feature tables are dropped and
                    // refilled. Settings, preferences, dual tasks, trivia items, game saves and
                    // the version row are kept.
                    if (bUpgrade)
                    {
                        // Drop Pre Made User tables
                        await _connection.DropTableAsync<BranelinAnimations>();
                        await _connection.DropTableAsync<CognitiveSVGs>();
                        await _connection.DropTableAsync<CognitiveShapeKeys>();
                        await _connection.DropTableAsync<BranelinFeatures>();

                        // Re-create tables
                        await _connection.CreateTableAsync<BranelinAnimations>();
                        await _connection.CreateTableAsync<CognitiveSVGs>();
                        await _connection.CreateTableAsync<CognitiveShapeKeys>();
                        await _connection.CreateTableAsync<BranelinFeatures>();

                        // Insert Pre Made User Animations
                        var animations = await prePopConnection.Table<BranelinAnimations>().ToListAsync();
                        await _connection.InsertAllAsync(animations);

                        // Insert Pre Made User CognitiveSVGs
                        var cognitiveSvGs = await prePopConnection.Table<CognitiveSVGs>().ToListAsync();
                        await _connection.InsertAllAsync(cognitiveSvGs);

                        // Insert Pre Made User CognitiveShapeKeys
                        var shapeKeys = await prePopConnection.Table<CognitiveShapeKeys>().ToListAsync();
                        await _connection.InsertAllAsync(shapeKeys);

                        // Insert Features
                        var features = await prePopConnection.Table<BranelinFeatures>().ToListAsync();
                        await _connection.InsertAllAsync(features);

                        // Stores the new version so that later builds compare against it. The raw
                        // SQL sets the version column on every row of the Version table.
                        await _connection.ExecuteAsync("Update Version Set version = ?", newVersion?.Version ?? 1);
                    }
                }
                catch (Exception ex)
                {
                    var dataCache = AutoFacResolver.Resolve<IDataCache>();
                    _debugService?.TrackEvent("DB Issue", new Dictionary<string, string> { { "UpgradeDB", $"PrePopPath {databasePath}" }, { "Exception", ex.Message }, { "UserID", dataCache?.Me?.Id } });
                    // Rethrowing sends the failure to CreateConnection's catch, which deletes
                    // Branelin.db and rebuilds it. It also skips the Upgrade.db delete below.
                    throw;
                }
                finally
                {
                    if (prePopConnection != null)
                        await prePopConnection.CloseAsync();
                }
            }

            // Reached after a successful upgrade pass or when no upgrade was attempted. In both
            // cases Upgrade.db is removed.
            System.IO.File.Delete(databasePath);
        }

        /// <summary>
        /// A null argument is ignored. Username and password are encrypted in place, so the
        /// caller's object holds the ciphertext afterwards. An empty field is skipped rather than
        /// cleared, so a value stored earlier stays in SecureStorage.
        /// </summary>
        public async Task InsertSettingsAsync(Settings settings)
        {
            if (settings == null)
                return;

            // Encrypt Username & Password so we can't easily see it even in a DB lookup
            if (!string.IsNullOrEmpty(settings.Username))
                settings.Username = await EncryptionUtils.Encrypt(settings.Username);
            if (!string.IsNullOrEmpty(settings.Password))
                settings.Password = await EncryptionUtils.Encrypt(settings.Password);

            // Store the Location and Login info in more secure places if available
            if (!string.IsNullOrEmpty(settings.Username))
                await SecureStorage.SetAsync("username", settings.Username);
            if (!string.IsNullOrEmpty(settings.Password))
                await SecureStorage.SetAsync("password", settings.Password);
            if (!string.IsNullOrEmpty(settings.Token))
                await SecureStorage.SetAsync("token", settings.Token);
            // Always written, as the ApiTarget enum name. GetSettingsAsync maps that name back to
            // the enum value.
            await SecureStorage.SetAsync("targetServer", ((HttpServiceUtils.ApiTarget)settings.TargetServer).ToString());
            if (!string.IsNullOrEmpty(settings.Location))
                await SecureStorage.SetAsync("locationStr", settings.Location);
            if (!string.IsNullOrEmpty(settings.LocationServer))
                await SecureStorage.SetAsync("locationServer", settings.LocationServer);

            // Nothing is inserted after the delete. GetSettingsAsync then finds no row and
            // rebuilds the settings from SecureStorage.
            await CreateConnection();
            // Delete Existing settings, theres only 1
            await _connection.DeleteAllAsync<Settings>();
        }

        /// <summary>
        /// A Settings row wins if one exists. Otherwise values come from SecureStorage, but only
        /// when a username is stored there. The result is never null: when nothing is found, an
        /// empty Settings is returned.
        /// </summary>
        public async Task<Settings> GetSettingsAsync()
        {
            await CreateConnection();
            // Get Existing setting
            var settings = await _connection.Table<Settings>().FirstOrDefaultAsync();

            // Look in SecureStorage
            if (settings == null)
            {
                var username = await SecureStorage.GetAsync("username");
                if (!string.IsNullOrEmpty(username))
                {
                    settings = new Settings {
                        Username = username,
                        Password = await SecureStorage.GetAsync("password"),
                        Token = await SecureStorage.GetAsync("token"),
                        Location = await SecureStorage.GetAsync("locationStr"),
                        LocationServer = await SecureStorage.GetAsync("locationServer")
                    };
                    var targetServer = await SecureStorage.GetAsync("targetServer");
                    // A missing or unknown stored name falls back to Live.
                    settings.TargetServer = targetServer switch
                    {
                        "Live" => (int)HttpServiceUtils.ApiTarget.Live,
                        "Test" => (int)HttpServiceUtils.ApiTarget.Test,
                        "PreProd" => (int)HttpServiceUtils.ApiTarget.PreProd,
                        "Local" => (int)HttpServiceUtils.ApiTarget.Local,
                        _ => (int)HttpServiceUtils.ApiTarget.Live,
                    };
                }
            }

            // Decrypt Username & Password
            if (settings != null && !string.IsNullOrEmpty(settings.Username))
                settings.Username = await EncryptionUtils.Decrypt(settings.Username);
            // Decryption applies whichever source the values came from, because both the table row
            // and SecureStorage hold the encrypted form written by InsertSettingsAsync.
            if (settings != null && !string.IsNullOrEmpty(settings.Password))
                settings.Password = await EncryptionUtils.Decrypt(settings.Password);

            return (settings ?? new Settings());
        }

        /// <summary>
        /// Does not call CreateConnection. It closes any open connection and deletes Branelin.db,
        /// while SecureStorage entries are left as they are. The next repository call recreates an
        /// empty database.
        /// </summary>
        public async Task DeleteMeAsync()
        {
            var databasePath = "";
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    databasePath = System.IO.Path.Combine(docFolder, "..", "Library", "Branelin.db");
                    break;
                case Device.Android:
                    var personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    databasePath = System.IO.Path.Combine(personalFolder, "Branelin.db");
                    break;
            }

            if (_connection != null)
                await _connection.CloseAsync();
            _connection = null;
            System.IO.File.Delete(databasePath);
        }

        /// <summary>
        /// When the user has no preferences yet, a new record uses the given time, a countdown of 7
        /// and the Monday, Wednesday, Friday default. Otherwise only DailyReminder changes. The
        /// record is written back either way.
        /// </summary>
        public async Task<Preferences> UpdateDailyReminderTimeAsync(string id, string time)
        {
            await CreateConnection();
            var preferences = await GetPreferencesAsync(id);
            if (preferences == null)
            {
                preferences = CreatePreferences(id, time, 7);
            }
            else
            {
                preferences.DailyReminder = time;
            }

            await _connection.InsertOrReplaceAsync(preferences);

            return preferences;
        }

        public async Task SaveNewReminderSettingsAsync(string id, IReadOnlyCollection<DayOfWeek> days)
        {
            await CreateConnection();
            var preferences = (await GetPreferencesAsync(id)) ?? CreatePreferences(id, "9:00", 7);
            // Each day is stored by its name, and a value with no DayOfWeek name is dropped. For
            // example, {Monday, Friday} becomes "Monday,Friday", and an empty collection gives "".
            var s = days.Select(d => d.ToString()).Where(d => Enum.IsDefined(typeof(DayOfWeek), d)).ToList();
            preferences.ReminderDays = string.Join(",", s);
            await _connection.InsertOrReplaceAsync(preferences);
        }

        public async Task ClearExistingReminderSettingsAsync(string id)
        {
            await CreateConnection();
            var preferences = (await GetPreferencesAsync(id)) ?? CreatePreferences(id, "9:00", 7);
            // Stores an empty day list instead of deleting the record, so the reminder time,
            // countdown and culture are kept.
            preferences.ReminderDays = string.Empty;
            await _connection.InsertOrReplaceAsync(preferences);
        }

        public async Task UpdateCountdownTimeAsync(string id, int seconds)
        {
            await CreateConnection();
            var preferences = (await GetPreferencesAsync(id)) ?? CreatePreferences(id, "9:00", 7);
            preferences.CountdownTime = seconds;
            await _connection.InsertOrReplaceAsync(preferences);
        }

        public async Task UpdateLanguageSettingAsync(string id, string cultureCode)
        {
            await CreateConnection();
            // ConfigureAwait(true) resumes on the captured context, the same as a plain await.
            var preferences = (await GetPreferencesAsync(id).ConfigureAwait(true)) ??
                (CreatePreferences(id, "9:00", 7));
            preferences.CultureCode = cultureCode;
            await _connection.InsertOrReplaceAsync(preferences);
        }

        /// <summary>
        /// With an id, it looks up that user and records the id as LastKnownUserId when a row is
        /// found. Without an id, it uses the stored LastKnownUserId, or failing that the first row
        /// in the table. It returns null when nothing matches.
        /// </summary>
        public async Task<Preferences> GetPreferencesAsync(string id = null)
        {
            await CreateConnection();
            Preferences preferences = null;

            if (string.IsNullOrEmpty(id))
            {
                string lastKnownUserId = await SecureStorage.GetAsync("LastKnownUserId");
                if (!string.IsNullOrEmpty(lastKnownUserId))
                {
                    preferences = await _connection.Table<Preferences>()
                        .Where(x => x.Id == lastKnownUserId)
                        .FirstOrDefaultAsync();
                }
                else
                {
                    preferences = await _connection.Table<Preferences>()
                        .FirstOrDefaultAsync();
                }
            }
            else
            {
                preferences = await _connection.Table<Preferences>()
                    .Where(x => x.Id == id)
                    .FirstOrDefaultAsync();

                if (preferences != null)
                {
                    await SecureStorage.SetAsync("LastKnownUserId", id);
                }
            }

            return preferences;
        }

        /// <summary>
        /// Builds the record only, and the callers save it. Every caller passes 7 for the
        /// countdown. The daily time is "9:00" except in UpdateDailyReminderTimeAsync, which passes
        /// its own time.
        /// </summary>
        private Preferences CreatePreferences(string id, string time, int countdown)
        {
            return new Preferences
            {
                Id = id,
                DailyReminder = time,
                CountdownTime = countdown,
                ReminderDays = "Monday,Wednesday,Friday"
            };
        }

        /// <summary>
        /// Used to add dualtasks to the database.
        /// </summary>
        /// <param name="dualTasks">The dual task to be inserted into the database</param>
        /// <param name="cognitive">The array of cognitive language options to be inserted into the database.</param>
        /// <returns>Nothing</returns>
        public async Task InsertDualTaskInfo(DualTasksWithContent dualTasks, List<CognitiveTriviaItemModel> cognitive)
        {
            // Nothing happens unless both arguments are non-null. Trivia items are grouped under
            // their dual task by sharing its Id, so the old items with that Id are deleted before
            // the new list is inserted. Items must carry dualTasks.Id for the lookups below to
            // find them.
            if (dualTasks != null && cognitive != null)
            {
                {
                    await CreateConnection();
                    await _connection.InsertOrReplaceAsync(dualTasks);
                    await _connection.Table<CognitiveTriviaItemModel>().DeleteAsync(x => x.Id == dualTasks.Id);
                    await _connection.InsertAllAsync(cognitive);
                }
            }
        }

        public async Task UpdateDualTaskCognitive(List<CognitiveTriviaItemModel> cognitive)
        {
            // The first item's Id decides which group is deleted. Items in the list with a
            // different Id are still inserted, but older rows under those Ids stay.
            if (cognitive != null && cognitive.Count > 0)
            {
                await CreateConnection();
                var id = cognitive[0].Id;
                await _connection.Table<CognitiveTriviaItemModel>().DeleteAsync(x => x.Id == id);
                await _connection.InsertAllAsync(cognitive);
            }
        }

        /// <summary>
        /// Gets the number of dual tasks in the database
        /// </summary>
        /// <returns>An integer count</returns>
        public async Task<int> GetDualTaskInfoCount()
        {
            // Returns the number of dual tasks only when each of them has at least one trivia
            // item. For example, three tasks with one lacking items returns 0.
            await CreateConnection();
            var count = await _connection.Table<DualTasksWithContent>().CountAsync();

            if (count > 0)
            {
                var dts = await _connection.Table<DualTasksWithContent>().ToListAsync();
                foreach (var dt in dts)
                {
                    var cti = await _connection.Table<CognitiveTriviaItemModel>().Where(x => x.Id == dt.Id).ToListAsync();
                    if ((cti?.Count ?? 0) <= 0)
                        return 0;
                }
            }
                
            return count;
        }

        /// <summary>
        /// Gets the dual task with the given id and its cognitive items from the database
        /// </summary>
        /// <returns>A dictionary holding the dual task and its items, or null if it is not found</returns>
        public async Task<Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>> GetDualTaskInfo(Guid? dualTaskId)
        {
            // The dictionary always holds a single entry, and its list may be empty. Null is
            // returned for a null id or an unknown task.
            if (dualTaskId != null)
            {
                await CreateConnection();
                var dualTask = await _connection.Table<DualTasksWithContent>().Where(x => x.Id == dualTaskId).FirstOrDefaultAsync();

                if (dualTask != null)
                {
                    var cti = await _connection.Table<CognitiveTriviaItemModel>().Where(x => x.Id == dualTaskId).ToListAsync();

                    return new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>
                    {
                        [dualTask] = cti
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the dual task with the given code and its cognitive items from the database
        /// </summary>
        /// <returns>A dictionary holding the dual task and its items, or null if it is not found</returns>
        public async Task<Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>> GetDualTaskInfo(string dualTaskCode)
        {
            // The same as the Guid overload, but it matches the task's Code and then loads the
            // items by the task's Id.
            if (dualTaskCode != null)
            {
                await CreateConnection();
                var dualTask = await _connection.Table<DualTasksWithContent>().Where(x => x.Code == dualTaskCode).FirstOrDefaultAsync();

                if (dualTask != null)
                {
                    var cti = await _connection.Table<CognitiveTriviaItemModel>().Where(x => x.Id == dualTask.Id).ToListAsync();

                    return new Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>
                    {
                        [dualTask] = cti
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Removes dual tasks that have no usable cognitive items from the database
        /// </summary>
        /// <returns>The id and code of each removed dual task</returns>
        public async Task<List<(Guid id, string code)>> CleanupDualTasks()
        {
            // A task is removed when it has no trivia items, or when its Type contains
            // "4questiontrivia" in any case and every item's Question is null. For example, a
            // "4QuestionTrivia" task with two null-question items is removed, while one with any
            // question set is kept. Only the dual task rows are deleted, and their trivia items
            // stay in place.
            await CreateConnection();
            var listToDelete = new List<(Guid id, string code)>();
            var dualTasks = await _connection.Table<DualTasksWithContent>().ToListAsync();
            foreach (var dualTask in dualTasks)
            {
                var cti = await _connection.Table<CognitiveTriviaItemModel>().Where(x => x.Id == dualTask.Id).ToListAsync();

                if (cti != null && cti.Count > 0)
                {
                    if (!dualTask.Type.ToLower().Contains("4questiontrivia") || !cti.All(x => x.Question == null))
                        continue;
                }

                listToDelete.Add((dualTask.Id, dualTask.Code));
            }

            foreach (var delete in listToDelete)
            {
                await _connection.DeleteAsync<DualTasksWithContent>(delete.id);
            }

            return listToDelete;
        }

        /// <summary>
        /// Translation applies only when a category is given. Without one, all cards are returned
        /// untranslated, even if translate is true.
        /// </summary>
        public async Task<List<CognitiveSVGs>> GetCognitiveSVGs(string category = null, bool translate = false)
        {
            await CreateConnection();
            if (!string.IsNullOrEmpty(category))
            {
                var svg = await _connection.Table<CognitiveSVGs>().Where(x => x.Category == category).ToListAsync();
                if (translate)
                {
                    // Update using Localized Strings
                    foreach (CognitiveSVGs card in svg)
                    {
                        // The resource key is Category_Shape; for example, "Animals" and "Cat"
                        // gives "Animals_Cat". Shape is replaced only on the returned objects and
                        // is not saved back. If no resource is found, the stored shape is kept.
                        var resource = AppResources.ResourceManager.GetString(card.Category + "_" + card.Shape, AppResources.Culture ?? CultureInfo.CurrentCulture);
                        if (!string.IsNullOrEmpty(resource))
                            card.Shape = resource;
                    }
                }
                return svg;
            }
            return await _connection.Table<CognitiveSVGs>().ToListAsync();
        }

        public async Task<List<CognitiveShapeKeys>> GetCognitiveShapeKeys()
        {
            await CreateConnection();
            return await _connection.Table<CognitiveShapeKeys>().ToListAsync();
        }

        /// <summary>
        /// Returns only the cards whose Shape exactly matches (case-sensitive) a stored shape key,
        /// in query order. A null or empty category means every card is checked.
        /// </summary>
        public async Task<List<CognitiveSVGs>> GetCompleteCognitiveSvgs(string category)
        {
            await CreateConnection();

            List<CognitiveSVGs> svgs;

            if (!string.IsNullOrEmpty(category))
                svgs = await _connection.Table<CognitiveSVGs>().Where(x => x.Category == category).ToListAsync();
            else
                svgs = await _connection.Table<CognitiveSVGs>().ToListAsync();

            List<CognitiveShapeKeys> shapeKeys = await _connection.Table<CognitiveShapeKeys>().ToListAsync();

            var cognitiveSvgs = new List<CognitiveSVGs>();
            foreach (var svg in svgs)
            {
                var doesShapeExist = shapeKeys.FirstOrDefault(x => x.Shape == svg.Shape);
                if (doesShapeExist != null)
                {
                    cognitiveSvgs.Add(svg);
                }
            }

            return cognitiveSvgs;
        }

        /// <summary>
        /// Returns the first save for the game name, or null when there is none.
        /// </summary>
        public async Task<GameSaves> GetGameSaveDataAsync(string game)
        {
            await CreateConnection();
            return await _connection.
                    Table<GameSaves>().
                    Where(x => x.Game == game).
                    FirstOrDefaultAsync();
        }

        public async Task SaveGameDataAsync(GameSaves gameSaves)
        {
            await CreateConnection();
            await this._connection.InsertOrReplaceAsync(gameSaves);
        }

        /// <summary>
        /// A null animation is ignored. Otherwise the stored copy is replaced or a new one is
        /// added.
        /// </summary>
        public async Task InsertOrUpdateAnimationAsync(BranelinAnimations branelinAnimation)
        {
            if (branelinAnimation is null)
                return;
            await CreateConnection();
            await this._connection.InsertOrReplaceAsync(branelinAnimation);
        }

        /// <summary>
        /// Whether the feature is switched on and has not expired.
        /// </summary>
        public async Task<bool> IsFeatureNameEnabled(string featureName)
        {
            await CreateConnection();
            var feature = await _connection.Table<BranelinFeatures>().Where(x => x.FeatureName == featureName).FirstOrDefaultAsync();
            // A missing feature counts as disabled. Expiry is compared with local time, so an
            // ExpireOn in the past turns an enabled feature off.
            return feature != null && feature.Enabled && (feature.ExpireOn == null || feature.ExpireOn > DateTime.Now);
        }

        public async Task<List<BranelinAnimations>> GetAllAnimationsAsync()
        {
            await CreateConnection();
            return await _connection.Table<BranelinAnimations>().ToListAsync();
        }

        /// <summary>
        /// Stores the given animations over the ones kept; returns how many were stored.
        /// </summary>
        public async Task<int> UpdateAllAnimationsAsync(IList<BranelinAnimations> animations)
        {
            // An empty or null list returns 0 before any connection is opened. Each animation is
            // written on its own, and the result adds up the rows each write reports.
            if (animations is null || animations.Count == 0)
                return 0;
            await CreateConnection();
            int count = 0;
            foreach (var animation in animations)
            {
                count += await this._connection.InsertOrReplaceAsync(animation);
            }
            return count;
        }

        public async Task<BranelinAnimations> GetAnimationAsync(string id)
        {
            // A null or empty id returns null. The first lookup takes an exact Id or an
            // AlternateId equal to the whole id. The fallback treats AlternateId as a
            // comma-separated list.
            if (id != null && id.Length > 0)
            {
                await CreateConnection();
                var animation = await _connection.FindAsync<BranelinAnimations>(x => x.Id == id || x.AlternateId == id);

                if (animation == null)
                {
                    // The substring match only narrows the candidates; the split below must then
                    // find an exact entry. For example, "walk,run" matches "run" and "RUN" but not
                    // "ru". Entries are not trimmed, so "walk, run" would not match "run".
                    var remap = await _connection.Table<BranelinAnimations>().Where(x => x.AlternateId.Contains(id)).ToListAsync();

                    foreach (var remapOption in remap)
                    {
                        var alts = remapOption.AlternateId.Split(',');
                        if (alts.Any(x => x.Equals(id, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            animation = remapOption;
                            break;
                        }
                    }
                }

                return animation;
            }

            return null;
        }
    }
}
