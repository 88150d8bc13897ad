// Stand-in for SKGL.Validate (the licence-key validation library, not served): no key is valid.
using System;

namespace SKGL
{
    public class Validate
    {
        public string secretPhase { get; set; }

        public string Key { get; set; }

        /// <summary>Always false: this stand-in accepts no key.</summary>
        public bool IsValid => false;

        public DateTime CreationDate => DateTime.MinValue;

        public DateTime ExpireDate => DateTime.MinValue;

        public bool IsOnRightMachine => false;
    }
}
