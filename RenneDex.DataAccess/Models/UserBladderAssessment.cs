using System;

namespace RenneDex.DataAccess.Models
{
    public class UserBladderAssessment
    {
        /// <summary>
        /// This is an internally used value to track version numbers.
        /// </summary>
        /// <remarks>
        /// Combines well with the single code that is invoked to build the schema.
        /// </remarks>
        public string Version { get; set; }
        public string Code { get; set; }
        public string Response01 { get; set; }
        public string Response02 { get; set; }
        public string Response03 { get; set; }
        public string Response04 { get; set; }
        public string Response05 { get; set; }
        public string Response06 { get; set; }
        public string Response07 { get; set; }
        public string Response08 { get; set; }
        public string Response09 { get; set; }
        public string Response10 { get; set; }
        public string Response11 { get; set; }
        public string Response12 { get; set; }
    }
}
