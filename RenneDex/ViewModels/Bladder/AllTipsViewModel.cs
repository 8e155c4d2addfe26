/*
 * Holds a list of bladder tips for binding. It fills the list on request by fetching every tip
 * from the cloud API, using the token kept in the data cache. BladderTips stays null until
 * LoadAllTipsAsync has completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RenneDex.DataAccess.Models.Bladder;
using RenneDex.DataAccess.Services;
using RenneDex.Services;

namespace RenneDex.ViewModels.Bladder
{
    public class AllTipsViewModel : ViewModel
    {
        private readonly IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;

        private IReadOnlyList<BladderTipModel> _bladderTips;

        public IReadOnlyList<BladderTipModel> BladderTips
        {
            get
            {
                return _bladderTips;
            }
            set
            {
                Set(ref _bladderTips, value, nameof(BladderTips));
            }
        }

        public AllTipsViewModel(IDataCache dataCache, BranelinCloudAPI cloudApi) {
            _dataCache = dataCache;
            _cloudApi = cloudApi;
        }

        public async Task LoadAllTipsAsync()
        {
            // Assigning through the BladderTips setter, rather than the field, routes the new list
            // through Set with the property's name.
            BladderTips = await _cloudApi.GetAllBladderTipsAsync(_dataCache.Token);
        }
    }
}
