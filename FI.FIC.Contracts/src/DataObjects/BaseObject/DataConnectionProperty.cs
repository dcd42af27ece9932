/*
 * Holds the settings of one data connection: server name, IP and port, database name, login by
 * user name and password or by NT login, and an MSSQL read-only flag. The agent IIDs, token and
 * AgentDBType describe a connection that goes through an agent, and Port is kept as a string.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DataConnectionProperty : FICDataTransferObject
    {
        public string PassWord { get; set; }
        public bool MSSQLReadOnly { get; set; }
        public string DBName { get; set; }
        public bool LoginNT { get; set; }
        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string ServerIP { get; set; }
        public string Port { get; set; }
        public string AgentIID { get; set; }
        public string AgentDBIID { get; set; }
        public string AgentToken { get; set; }
        public AgentDataConnectionTypes AgentDBType { get; set; }
    }
}
