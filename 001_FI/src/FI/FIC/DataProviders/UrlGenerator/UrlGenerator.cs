/*
 * A serializable data contract describing one URL generator found in a plug-in assembly: its ID,
 * display text, the assembly and class that implement it, its version, its list position and its
 * parameter names. Params starts as an empty list, so it is non-null unless a caller assigns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace FI.FIC.DataProviders.UrlGenerator
{
    [Serializable]
    [DataContract]
    public class UrlGenerator
    {
        [DataMember]
        public string UrlGeneratorID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string RunDLL { get; set; }

        [DataMember]
        public string FullClassName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }

        [DataMember]
        public List<string> Params
        {
            get { return _Params; }
            set { _Params = value; }
        }


        [DataMember]
        public string AssemblyId { get; set; }

        private List<string> _Params = new List<string>();
    }
}
