using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// The remote service that ShapeFileProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IShapeFileProvider
    {
        void DeleteShape(string companyid, long shapeid, string useriid);
        byte[] GetShapeData(string companyid, long shapeid);
        ShapeFileInfo[] GetShapeFileInfos(string companyid, string searchtext);
        long ImportShape(string companyid, string name, string notes, string useriid, string filename, byte[] data);
        void UpdateShapeName(string companyid, long shapeid, string name, string notes);
    }
}
