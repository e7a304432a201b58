/*
 * Holds the settings of a language merge job as a data contract whose members serialize in their
 * Order.
 */
using System;
using System.Runtime.Serialization;

namespace ExcelConfigExport
{
    [DataContract]
    public class LanguageMergeConfig
    {
        [DataMember(Order = 0)]
        public String srcFile { get; set; }

        [DataMember(Order = 1)]
        public String dstFile { get; set; }

        [DataMember(Order = 2)]
        public String resultFilePath { get; set; }

        [DataMember(Order = 3)]
        public String resultFile { get; set; }
        
        [DataMember(Order = 4)]
        public String[] languages { get; set; }

        [DataMember(Order = 5)]
        public String[] selectLanguages { get; set; }
        
        /// <summary>
        /// An int, like the fillMode parameter of ExcelData.Merge, which compares it with
        /// ExcelMergeFillMode.OnlyBlank.
        /// </summary>
        [DataMember(Order = 6)]
        public int fillMode { get; set; }
    }
}
