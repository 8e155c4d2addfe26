/*
 * Loads every stored animation, passes them to the cloud API, writes the list it returns back to
 * the repository, and reports success only when the repository's update count matches that list's
 * size.
 */
using System.Linq;
using System.Threading.Tasks;
using RenneDex.Models.DB;
using RenneDex.Repositories;

namespace RenneDex.Services
{
  public class AnimationUpdateService
  {
    private readonly IRepository branelinRepository;
    private readonly BranelinCloudAPI _cloudApi;

    public AnimationUpdateService(IRepository branelinRepository, BranelinCloudAPI branelinCloudApi)
    {
      this.branelinRepository = branelinRepository;
      _cloudApi = branelinCloudApi;
    }

    public async Task<bool> UpdateAnimations()
    {
      var checkAnimations = await branelinRepository.GetAllAnimationsAsync().ConfigureAwait(true);
      var list = await _cloudApi.RequestAnimationUpdatesAsync(checkAnimations).ConfigureAwait(true);

      var result = await branelinRepository.UpdateAllAnimationsAsync(list).ConfigureAwait(true);
      // A count that differs from the list length, for example 3 written out of 4 returned, makes
      // the method return false.
      if (result != list.Count)
      {
        return false;
      }

      return true;
    }
  }
}
