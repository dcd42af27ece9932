/*
 * Forwards each device operation to the remote service by passing the method's own name and its
 * arguments, in declared order, to Invoke_ from RemoteClientBase and returning the typed result. A
 * static constructor registers DataTypes before first use, and ServiceTypeClassName supplies the
 * interface's full name. AddInstallNotes alone does work on the client: its public overload packs
 * the attachment tuples with PackAttachments and then calls the explicit interface implementation
 * that sends the bytes.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// Client proxy for devices (telematics units): the devices, their pairing with assets, comments
    /// and install notes.
    /// </summary>
    public class DeviceProvider : Zenlanix.Standard.RemoteClientBase, IDeviceProvider
    {
        /// <summary>
        /// Evaluates to the namespace-qualified name
        /// Zenlanix.Fleet.Services.Device.IDeviceProvider, so moving or renaming the interface
        /// changes what ServiceTypeClassName returns.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IDeviceProvider).FullName;

        /// <summary>
        /// Each data class is listed next to its array form because the methods here take or return
        /// both, for example DeviceInfo in AddNewDevice and DeviceInfo[] in GetDevices.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(DeviceInfo), typeof(DeviceInfo[]),
            typeof(Zenlanix.Fleet.Services.CommentInfo), typeof(Zenlanix.Fleet.Services.CommentInfo[]),
            typeof(InstallNotesItem), typeof(InstallNotesItem[]),
            typeof(DevicePairingLog), typeof(DevicePairingLog[]),
            typeof(DevicePairingAttachmentItem), typeof(DevicePairingAttachmentItem[]),
            typeof(DevicePairingInfo), typeof(DevicePairingInfo[])
        };

        /// <summary>
        /// Static field initializers run before this body, so DataTypes is already filled when it
        /// is registered; the runtime runs this once, before the first instance or static member
        /// use.
        /// </summary>
        static DeviceProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so callers can register the types without creating a client; calling it first
        /// triggers the static constructor, so an explicit call registers the list a second time.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public DeviceProvider(string[] servers)
            : base(servers) { }

        public DeviceProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the saved device with its new id.
        /// </summary>
        public DeviceInfo AddNewDevice(string companyid, DeviceInfo device)
        {
            return Invoke_<DeviceInfo>("AddNewDevice", companyid, device);
        }

        public bool CalampDeviceHasData(string companyid, string sn)
        {
            return Invoke_<bool>("CalampDeviceHasData", companyid, sn);
        }

        /// <summary>
        /// Takes the device id and serial number but no company id, as do the two pairing-id calls
        /// and _GetCalampDeviceSN.
        /// </summary>
        public void ChangeDeviceContractor(long deviceid, string sn, string contractor)
        {
            Invoke_("ChangeDeviceContractor", deviceid, sn, contractor);
        }

        public Zenlanix.Fleet.Services.CommentInfo[] GetDeviceComments(string companyid, long deviceid)
        {
            return Invoke_<Zenlanix.Fleet.Services.CommentInfo[]>("GetDeviceComments", companyid, deviceid);
        }

        public InstallNotesItem[] GetDeviceInstallNotes(string companyid, long deviceid)
        {
            return Invoke_<InstallNotesItem[]>("GetDeviceInstallNotes", companyid, deviceid);
        }

        public DevicePairingLog[] GetDevicePairingLogsByAsset(string companyid, long assetid, string token)
        {
            return Invoke_<DevicePairingLog[]>("GetDevicePairingLogsByAsset", companyid, assetid, token);
        }

        public DevicePairingLog[] GetDevicePairingLogsByDevice(string companyid, long deviceid, string token)
        {
            return Invoke_<DevicePairingLog[]>("GetDevicePairingLogsByDevice", companyid, deviceid, token);
        }

        public DeviceInfo[] GetDevices(string companyid, string searchtext)
        {
            return Invoke_<DeviceInfo[]>("GetDevices", companyid, searchtext);
        }

        public DeviceInfo GetDevicesBySN(string companyid, string source, string sn)
        {
            return Invoke_<DeviceInfo>("GetDevicesBySN", companyid, source, sn);
        }

        public DevicePairingAttachmentItem[] GetPairingAttachments(long pairingid)
        {
            return Invoke_<DevicePairingAttachmentItem[]>("GetPairingAttachments", pairingid);
        }

        public string GetPairingSignature(long pairingid)
        {
            return Invoke_<string>("GetPairingSignature", pairingid);
        }

        /// <summary>
        /// Returns the id of the asset the device is paired with.
        /// </summary>
        public long PairAsset(string companyid, long deviceid, long assetid, DevicePairingInfo pairing)
        {
            return Invoke_<long>("PairAsset", companyid, deviceid, assetid, pairing);
        }

        public void SubmitDeviceComment(string companyid, string useriid, long deviceid, string comment)
        {
            Invoke_("SubmitDeviceComment", companyid, useriid, deviceid, comment);
        }

        public void UnPairAsset(string companyid, long deviceid, string notes)
        {
            Invoke_("UnPairAsset", companyid, deviceid, notes);
        }

        public void UpdateDevice(string companyid, DeviceInfo device)
        {
            Invoke_("UpdateDevice", companyid, device);
        }

        public string _GetCalampDeviceSN(string input)
        {
            return Invoke_<string>("_GetCalampDeviceSN", input);
        }

        /// <summary>
        /// Adds an install note with its attachments (Item1 the file name, Item2 the data). The
        /// attachments travel packed in one byte array, as PackAttachments writes them.
        /// </summary>
        public void AddInstallNotes(string companyid, long deviceid, int notetype, string notes, Tuple<string, byte[]>[] attachments, string useriid, DateTime time)
        {
            ((IDeviceProvider)this).AddInstallNotes(companyid, deviceid, notetype, notes, PackAttachments(attachments), useriid, time);
        }

        void IDeviceProvider.AddInstallNotes(string companyid, long deviceid, int notetype, string notes, byte[] attachments, string useriid, DateTime time)
        {
            Invoke_("AddInstallNotes", companyid, deviceid, notetype, notes, attachments, useriid, time);
        }

        /// <summary>
        /// Writes the count (Int32), then for each attachment its name (a length-prefixed UTF-8
        /// string), the length of its data (Int32) and the data. A null array packs as a count of 0.
        /// </summary>
        public static byte[] PackAttachments(Tuple<string, byte[]>[] attachments)
        {
            // For one attachment named a.jpg with 3 bytes, the output is 4 count bytes, 1 length
            // byte plus 5 name bytes, 4 data-length bytes and the 3 data bytes: 17 in all; a null
            // array gives 4 zero bytes.
            using (var ms = new System.IO.MemoryStream())
            {
                // Names are prefixed with their UTF-8 byte length, not their character count, so a
                // name with non-ASCII characters takes more bytes than it has characters.
                using (var bw = new System.IO.BinaryWriter(ms, System.Text.Encoding.UTF8))
                {
                    bw.Write(attachments == null ? 0 : attachments.Length);
                    if (attachments != null)
                    {
                        foreach (var a in attachments)
                        {
                            // A null name is written as an empty string (a single zero length
                            // byte) and null data as length 0, so the reader always finds both
                            // fields; each element itself must be non-null because Item1 is read
                            // directly.
                            bw.Write(a.Item1 ?? string.Empty);
                            var data = a.Item2 ?? new byte[0];
                            bw.Write(data.Length);
                            bw.Write(data);
                        }
                    }
                }
                // Read after the writer's using block ends, because disposing the writer flushes
                // it; ToArray still works on the disposed MemoryStream.
                return ms.ToArray();
            }
        }
    }
}
