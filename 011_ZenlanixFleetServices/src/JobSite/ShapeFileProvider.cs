/*
 * Relays a company's shape file operations to the remote service: each method passes its own name
 * and arguments to Invoke_ and returns the typed result. ImportShape sends the file's bytes and
 * returns the new shape's id, which the delete, data and rename calls then take. GetShapeFileInfos
 * lists the shapes as records, and GetShapeData returns a shape's bytes.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// Client proxy for the shape files (map shapes) a company keeps.
    /// </summary>
    public class ShapeFileProvider : Zenlanix.Standard.RemoteClientBase, IShapeFileProvider
    {
        /// <summary>
        /// ServiceTypeClassName returns this value, so the remote target is named after the
        /// interface, not after this class.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IShapeFileProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(ShapeFileInfo), typeof(ShapeFileInfo[])
        };

        /// <summary>
        /// A static constructor runs before the first instance is created or any static member is
        /// used, so ShapeFileInfo is registered before any call can carry it.
        /// </summary>
        static ShapeFileProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public ShapeFileProvider(string[] servers)
            : base(servers) { }

        public ShapeFileProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public void DeleteShape(string companyid, long shapeid, string useriid)
        {
            Invoke_("DeleteShape", companyid, shapeid, useriid);
        }

        public byte[] GetShapeData(string companyid, long shapeid)
        {
            return Invoke_<byte[]>("GetShapeData", companyid, shapeid);
        }

        public ShapeFileInfo[] GetShapeFileInfos(string companyid, string searchtext)
        {
            return Invoke_<ShapeFileInfo[]>("GetShapeFileInfos", companyid, searchtext);
        }

        /// <summary>
        /// Returns the id of the new shape.
        /// </summary>
        public long ImportShape(string companyid, string name, string notes, string useriid, string filename, byte[] data)
        {
            return Invoke_<long>("ImportShape", companyid, name, notes, useriid, filename, data);
        }

        public void UpdateShapeName(string companyid, long shapeid, string name, string notes)
        {
            Invoke_("UpdateShapeName", companyid, shapeid, name, notes);
        }
    }
}
