/*
 * Declares the device calls that DeviceProvider forwards: devices and their lookup by serial
 * number, contractor changes, comments, install notes, pairing with assets, and the pairing logs,
 * attachments and signature.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// The remote service that DeviceProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IDeviceProvider
    {
        DeviceInfo AddNewDevice(string companyid, DeviceInfo device);
        bool CalampDeviceHasData(string companyid, string sn);
        /// <summary>
        /// One of the few members without a company id; GetPairingAttachments, GetPairingSignature
        /// and _GetCalampDeviceSN also take none.
        /// </summary>
        void ChangeDeviceContractor(long deviceid, string sn, string contractor);
        Zenlanix.Fleet.Services.CommentInfo[] GetDeviceComments(string companyid, long deviceid);
        InstallNotesItem[] GetDeviceInstallNotes(string companyid, long deviceid);
        DevicePairingLog[] GetDevicePairingLogsByAsset(string companyid, long assetid, string token);
        DevicePairingLog[] GetDevicePairingLogsByDevice(string companyid, long deviceid, string token);
        DeviceInfo[] GetDevices(string companyid, string searchtext);
        DeviceInfo GetDevicesBySN(string companyid, string source, string sn);
        DevicePairingAttachmentItem[] GetPairingAttachments(long pairingid);
        string GetPairingSignature(long pairingid);
        long PairAsset(string companyid, long deviceid, long assetid, DevicePairingInfo pairing);
        void SubmitDeviceComment(string companyid, string useriid, long deviceid, string comment);
        void UnPairAsset(string companyid, long deviceid, string notes);
        void UpdateDevice(string companyid, DeviceInfo device);
        string _GetCalampDeviceSN(string input);
        /// <summary>
        /// Takes the attachments as one byte array in the layout DeviceProvider.PackAttachments
        /// writes, not as the name and data tuples of DeviceProvider's public overload.
        /// </summary>
        void AddInstallNotes(string companyid, long deviceid, int notetype, string notes, byte[] attachments, string useriid, DateTime time);
    }
}
