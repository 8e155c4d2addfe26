/*
 * Plain settable holder for a display name, server name and country code.
 */
namespace RenneDex.ViewModels
{
    public class ApiLocationData
    {
        public string DisplayName { get; set; }
        public string ServerName { get; set; }
        public string CountryCode { get; set; }
    }
}
