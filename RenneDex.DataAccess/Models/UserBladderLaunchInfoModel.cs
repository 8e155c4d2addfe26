/*
 * Launch info extended with a list of launch screens, which starts as an empty array.
 */
using RenneDex.DataAccess.Enums;
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class UserBladderLaunchInfoModel : LaunchInfoModel
    {
        public IReadOnlyCollection<BladderLaunchScreen> LaunchScreens { get; set; } = new BladderLaunchScreen[] { };
    }
}
