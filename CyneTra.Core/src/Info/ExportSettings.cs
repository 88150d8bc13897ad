/*
 * Holds on/off switches for export. FailPredict, Risk, LCCA, Rehab and Twin start false.
 * RecreateGeoDB starts true, and Inspection and RUL start false.
 */
namespace CyneTra.Core.Info
{
    public class ExportSettings
    {
        public bool FailPredict 
        {
            get;
            set;
        }

        
        public bool Risk
        {
            get;
            set;
        }

        
        public bool LCCA
        {
            get;
            set;
        }

        
        public bool Rehab
        {
            get;
            set;
        }

        
        public bool Twin
        {
            get;
            set;
        }

        /// <summary>
        /// The only option that is on by default.
        /// </summary>
        public bool RecreateGeoDB 
        { 
            get; 
            set; 
        } = true;
        
        public bool Inspection
        {
            get;
            set;
        } = false;

        
        public bool RUL
        {
            get;
            set;
        } = false;
    }
}
