/*
 * Declares the map view operations that MapViewQueryClient implements, one remote call each, with
 * the parameter lists the client forwards unchanged.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// The remote service that MapViewQueryClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IMapViewQueryClient
    {
        AssetDocumentInfo[] GetAssetDocumentsOnMap(string companyid, long assetid);
        MapViewJobSiteItem[] GetAvailableJobSites(string companyid, string useriid, string searchtext, bool includeall);
        MapViewLocationItem[] GetContractorAndDealerLocations(string companyid);
        /// <summary>
        /// This is the only member that takes a structured request object, and the client registers
        /// MachineAlertViewQueryParameter by itself, with no array form, because no call returns
        /// it.
        /// </summary>
        AssetMapViewPinItem[] GetAssets(string companyid, string useriid, string searchtext, int onroad, MachineAlertViewQueryParameter param, bool includenolocation, int attachment);
        MapViewAssetItem[] GetAssetBasicInfos(string companyid, string useriid, long[] assetids);
        MapAlertViewDefinition[] GetMapAlertViews(string companyid, string viewtype);
        string SendSmartWitnessVideoRequestWithTime(string companyid, string useriid, long assetid, bool islivevideo, DateTime time, int duration, long driverid, string username, string email, string phonenumber, string carrier);
    }
}
