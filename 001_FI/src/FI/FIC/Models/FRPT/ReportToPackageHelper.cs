/*
 * Builds an export package from several reports in parallel. LoadPackage starts one thread per
 * report ID, each with its own copy of the export parameters. A semaphore sized to the processor
 * count limits how many reports load at once, and a shared counter tells LoadPackage when all
 * workers have finished. Each worker adds its result to the shared Package under a lock, so
 * reports appear in completion order, not in ID order. The fields are reset on every call, so one
 * instance can only run one LoadPackage at a time.
 */
using System;
using System.Threading;
using VALRITRA.FRPT;

namespace FI.FIC.Models.FRPT
{
    class ReportToPackageHelper
    {
        FRPTPackage Package;
        private object _SycObj = new object();
        int ThreadCount = 0;
        Semaphore ThreadPool;
        public FRPTPackage LoadPackage(Guid[] rptids, CExportReportParameter exportParameter)
        {
            ThreadCount = 0;
            int threadsCount = Environment.ProcessorCount;
            ThreadPool = new Semaphore(threadsCount, threadsCount);

            this.Package = new FRPTPackage();

            CExportReportParameter ep;
            foreach (Guid rptid in rptids)
            {
                // Each thread needs its own copy because ReportIID differs per report; a shared
                // instance would let threads overwrite each other's ID.
                ep = exportParameter.Copy();
                ep.ReportIID = rptid;

                // The counter is incremented before the thread starts, so the wait loop below
                // cannot see zero before a worker has registered.
                System.Threading.Interlocked.Increment(ref ThreadCount);
                Thread thread = new Thread(new ParameterizedThreadStart(DoGetReportPackage));
                thread.Start(ep);
            }
            // Polls every 30 ms until every worker has decremented the counter.
            while (ThreadCount > 0)
            {
                System.Threading.Thread.Sleep(30);
            }

            ThreadPool.Close();
            ThreadPool = null;

            return this.Package;
        }
        private void DoGetReportPackage(object obj)
        {
            CExportReportParameter exportParameter = obj as CExportReportParameter;
            ThreadPool.WaitOne();
            // A report that returns null or throws is left out of the package, and no error is
            // passed back.
            try
            {
                FRPTReportPackageValue rpt = GetReportPackage(exportParameter);
                if (rpt != null)
                {
                    lock (_SycObj)
                    {
                        this.Package.Reports.Add(rpt);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Release and decrement run after the try/catch so the semaphore and the waiting loop
            // are freed even when loading throws; release comes first because LoadPackage closes
            // the semaphore once the counter reaches zero.
            ThreadPool.Release();
            System.Threading.Interlocked.Decrement(ref ThreadCount);
        }
        private FRPTReportPackageValue GetReportPackage(CExportReportParameter exportParameter)
        {
            // Unknown report IDs give null, which the worker skips. FReport instances are exported
            // as type 0 through LoadFReportString2, and any other report as type 1 through
            // LoadFReportWithCellString2.
            Report rpt = Report.GetReport(exportParameter.ReportIID);
            if (rpt != null)
            {
                FRPTReportPackageValue repValue = new FRPTReportPackageValue();
                if (rpt is FReport)
                {
                    repValue.InnerID = rpt.InnerID;
                    repValue.ReportName = rpt.Name;
                    repValue.ReportType = 0;
                    repValue.DataString = ReportConvertor.LoadFReportString2(exportParameter);
                    // The group name comes from GetGroupNameById, so reports in the default group
                    // or in an unknown group get "00".
                    repValue.GroupName = ReportGroupManager.GetGroupNameById(rpt.GroupID);
                    repValue.Reserved.Add(FI.FIC.Models.FRPT.ReportConvertor.RptResToString(rpt));
                }
                else
                {
                    repValue = new FRPTReportPackageValue();
                    repValue.InnerID = rpt.InnerID;
                    repValue.ReportName = rpt.Name;
                    repValue.ReportType = 1;
                    repValue.DataString = ReportConvertor.LoadFReportWithCellString2(exportParameter);
                    repValue.GroupName = ReportGroupManager.GetGroupNameById(rpt.GroupID);
                    repValue.Reserved.Add(FI.FIC.Models.FRPT.ReportConvertor.RptResToString(rpt));
                }
                rpt = null;
                return repValue;
            }
            return null;
        }
    }
}
