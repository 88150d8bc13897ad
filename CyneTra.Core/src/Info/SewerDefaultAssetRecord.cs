/*
 * Keeps one template object for each sewer asset type and hands out copies of them.
 * GetDefaultRecord returns a deep copy of the stored template for the requested type, or a new
 * empty object if none is stored. SetDefaultRecord stores a deep copy of the given object in the
 * matching property, and for every type except Raingage it clears Output first. Both directions
 * copy through a Json.NET serialize-then-deserialize round trip. As a result the caller and the
 * stored template never share a reference, and edits on either side do not reach the other.
 */
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class SewerDefaultAssetRecord
    {
        /// <summary>
        /// Each property stays null until SetDefaultRecord stores a template for its type.
        /// </summary>
        public Junction Junction { get; set; }
        public Outfall Outfall { get; set; }
        public Divider Divider { get; set; }
        public Storage Storage { get; set; }
        public Pump Pump { get; set; }
        public Orifice Orifice { get; set; }
        public Weir Weir { get; set; }
        public Outlet Outlet { get; set; }
        public Conduit Conduit { get; set; }
        public Subcatchment Subcatchment { get; set; }
        public Raingage Raingage { get; set; }

        /// <summary>
        /// Picks the case by nType and returns the result as object, so the caller must cast it to
        /// the matching type. An nType that no case handles returns null.
        /// </summary>
        public object GetDefaultRecord(SewerAssetType nType)
        {
            object sctsval = null;
            switch (nType)
            {
                case SewerAssetType.Junction:
                    // The JSON round trip makes an independent copy. Members that Json.NET does
                    // not serialize take their default values in the copy. If no Junction template
                    // is stored, a new Junction is returned.
                    if (this.Junction != null) sctsval = JsonConvert.DeserializeObject<Junction>(JsonConvert.SerializeObject(this.Junction));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Junction();
                    break;
                case SewerAssetType.Outfall:
                    if (this.Outfall != null) sctsval = JsonConvert.DeserializeObject<Outfall>(JsonConvert.SerializeObject(this.Outfall));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Outfall();
                    break;
                case SewerAssetType.Divider:
                    if (this.Divider != null) sctsval = JsonConvert.DeserializeObject<Divider>(JsonConvert.SerializeObject(this.Divider));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Divider();
                    break;
                case SewerAssetType.Storage:
                    if (this.Storage != null) sctsval = JsonConvert.DeserializeObject<Storage>(JsonConvert.SerializeObject(this.Storage));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Storage();
                    break;
                case SewerAssetType.Pump:
                    if (this.Pump != null) sctsval = JsonConvert.DeserializeObject<Pump>(JsonConvert.SerializeObject(this.Pump));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Pump();
                    break;
                case SewerAssetType.Orifice:
                    if (this.Orifice != null) sctsval = JsonConvert.DeserializeObject<Orifice>(JsonConvert.SerializeObject(this.Orifice));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Orifice();
                    break;
                case SewerAssetType.Weir:
                    if (this.Weir != null) sctsval = JsonConvert.DeserializeObject<Weir>(JsonConvert.SerializeObject(this.Weir));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Weir();
                    break;
                case SewerAssetType.Outlet:
                    if (this.Outlet != null) sctsval = JsonConvert.DeserializeObject<Outlet>(JsonConvert.SerializeObject(this.Outlet));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Outlet();
                    break;
                case SewerAssetType.Conduit:
                    if (this.Conduit != null) sctsval = JsonConvert.DeserializeObject<Conduit>(JsonConvert.SerializeObject(this.Conduit));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Conduit();
                    break;
                case SewerAssetType.Subcatchment:
                    if (this.Subcatchment != null) sctsval = JsonConvert.DeserializeObject<Subcatchment>(JsonConvert.SerializeObject(this.Subcatchment));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Subcatchment();
                    break;
                case SewerAssetType.Raingage:
                    if (this.Raingage != null) sctsval = JsonConvert.DeserializeObject<Raingage>(JsonConvert.SerializeObject(this.Raingage));
                    //确保新建对象的引用地址与当前值对象的引用地址不一样。
                    if (sctsval == null)
                        sctsval = new Raingage();
                    break;
            }
            // Except for an unhandled nType, this is always a new instance and never the stored
            // template itself.
            return sctsval;
        }

        /// <summary>
        /// A null argument, or an object of a type not listed here, is ignored and leaves the
        /// stored templates unchanged. Types are tested in the order written, and the first
        /// matching is check decides which property is replaced.
        /// </summary>
        public void SetDefaultRecord(object pObj)
        {
            if (pObj == null) return;
            if (pObj is Junction)
            {
                var sctval = (Junction)pObj;
                // Copying before storing means later changes to pObj do not change the template.
                var pval = JsonConvert.DeserializeObject<Junction>(JsonConvert.SerializeObject(sctval));
                // Output is cleared on the copy only, so a template holds no result data and new
                // objects built from it start with no Output. The caller's object keeps its own
                // Output.
                pval.Output = null;
                this.Junction = pval;
            }
            else if (pObj is Outfall)
            {
                var sctval = (Outfall)pObj;
                var pval = JsonConvert.DeserializeObject<Outfall>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Outfall = pval;
            }
            else if (pObj is Divider)
            {
                var sctval = (Divider)pObj;
                var pval = JsonConvert.DeserializeObject<Divider>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Divider = pval;
            }
            else if (pObj is Storage)
            {
                var sctval = (Storage)pObj;
                var pval = JsonConvert.DeserializeObject<Storage>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Storage = pval;
            }
            else if (pObj is Pump)
            {
                var sctval = (Pump)pObj;
                var pval = JsonConvert.DeserializeObject<Pump>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Pump = pval;
            }
            else if (pObj is Orifice)
            {
                var sctval = (Orifice)pObj;
                var pval = JsonConvert.DeserializeObject<Orifice>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Orifice = pval;
            }
            else if (pObj is Weir)
            {
                var sctval = (Weir)pObj;
                var pval = JsonConvert.DeserializeObject<Weir>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Weir = pval;
            }
            else if (pObj is Outlet)
            {
                var sctval = (Outlet)pObj;
                var pval = JsonConvert.DeserializeObject<Outlet>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Outlet = pval;
            }
            else if (pObj is Conduit)
            {
                var sctval = (Conduit)pObj;
                var pval = JsonConvert.DeserializeObject<Conduit>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Conduit = pval;
            }
            else if (pObj is Subcatchment)
            {
                var sctval = (Subcatchment)pObj;
                var pval = JsonConvert.DeserializeObject<Subcatchment>(JsonConvert.SerializeObject(sctval));
                pval.Output = null;
                this.Subcatchment = pval;
            }
            else if (pObj is Raingage)
            {
                // The Raingage branch stores the copy as is and does not clear Output.
                var sctval = (Raingage)pObj;
                var pval = JsonConvert.DeserializeObject<Raingage>(JsonConvert.SerializeObject(sctval));
                this.Raingage = pval;
            }
        }
    }
}
