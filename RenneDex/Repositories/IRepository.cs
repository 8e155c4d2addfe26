/*
 * Asynchronous data-access contract over the app's database models. It covers settings,
 * preferences and reminder days and times keyed by id, countdown and language settings, cognitive
 * SVGs by category, dual-task content with its trivia items, and animations.
 */
using RenneDex.Models.DB;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneDex.Repositories
{
    public interface IRepository
    {
        Task InsertSettingsAsync(Settings settings);
        Task<Preferences> GetPreferencesAsync(string id);
        Task<Preferences> UpdateDailyReminderTimeAsync(string id, string time);
        /// <summary>
        /// Takes reminder days as a read-only collection of DayOfWeek values.
        /// </summary>
        Task SaveNewReminderSettingsAsync(string id, IReadOnlyCollection<DayOfWeek> days);
        Task ClearExistingReminderSettingsAsync(string id);

        Task<List<CognitiveSVGs>> GetCognitiveSVGs(string category, bool translate = false);

        Task UpdateCountdownTimeAsync(string id, int seconds);

        Task UpdateLanguageSettingAsync(string id, string cultureCode);



        Task<int> GetDualTaskInfoCount();
        Task<Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>> GetDualTaskInfo(Guid? dualTaskId);
        /// <summary>
        /// Returns id and code pairs as a list of named tuples.
        /// </summary>
        Task<List<(Guid id, string code)>> CleanupDualTasks();
        /// <summary>
        /// Overload of the Guid-based lookup that finds dual-task content by its string code
        /// instead; both return each dual task with its trivia items.
        /// </summary>
        Task<Dictionary<DualTasksWithContent, List<CognitiveTriviaItemModel>>> GetDualTaskInfo(string dualTaskCode);

        Task InsertDualTaskInfo(DualTasksWithContent dualTasks, List<CognitiveTriviaItemModel> cognitive);

        Task<List<BranelinAnimations>> GetAllAnimationsAsync();
        /// <summary>
        /// Takes the full animation list and returns an int.
        /// </summary>
        Task<int> UpdateAllAnimationsAsync(IList<BranelinAnimations> animations);
    }
}
