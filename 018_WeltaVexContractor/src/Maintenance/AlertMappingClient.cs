/*
 * Extends an alert mapping item with source, SPN, FMI, plain and enhanced descriptions, and make
 * and model names as text.
 */
using Zenlanix.Fleet.Services.AssetHealth;

namespace WeltaVex.Contractor.Maintenance
{
    public class AlertMappingClient : AlertMappingItem
    {
        public string Source { set; get; }
        public string SPN { set; get; }
        public string FMI { set; get; }
        public string Description { set; get; }
        public string EnhancedDescription { set; get; }
        public string MakeName { get; set; }
        public string ModelNames { get; set; }
    }
}
