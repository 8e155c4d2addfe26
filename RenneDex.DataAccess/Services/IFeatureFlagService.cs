/*
 * Declares the calls for feature highlights: fetch them by app version or by date, report the ids
 * viewed, and fetch the view history.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Models.FeatureHighlight;

namespace RenneDex.DataAccess.Services
{
    public interface IFeatureFlagService
    {
        Task<IList<FeatureHighlights>> GetFeatureHighlights(string token, string appVersion);

        Task PutFeatureHighlightsViewed(string token, IList<Guid> highlightsViewed);

        Task<FeatureHighlightHistory> GetNewFeaturesHistory(string token);

        /// <summary>
        /// Overloads the version lookup with a DateTime; a string argument selects the other
        /// overload.
        /// </summary>
        Task<IList<FeatureHighlights>> GetFeatureHighlights(string token, DateTime date);
    }
}
