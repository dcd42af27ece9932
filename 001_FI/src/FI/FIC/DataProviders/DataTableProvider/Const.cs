namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 装载数据池子的状态
    /// </summary> 
    enum DPWattingPoolState
    {
        /// <summary>
        /// 正在装载数据
        /// </summary>
        Loading,
        /// <summary>
        /// 装载完毕
        /// </summary>
        Loaded,
        /// <summary>
        /// 装载已经超时
        /// 装载完毕，由于超时已经释放了期资源
        /// </summary>
        Disposing
    }
    /// <summary>
    /// 等待池里的数据行为
    /// </summary>
    enum DPWaittingPoolBehavor
    {
        /// <summary>
        /// 我们需要等待数据池的到数据返回才能获得数据
        /// </summary>
        Waitting,
        /// <summary>
        /// 数据可能在缓存里面也可能已经装载完毕，可以直接装载数据
        /// </summary>
        ToLoadData,
        /// <summary>
        /// 已经有了缓存，不需要做其他的数据装载事情了
        /// </summary>
        AlreadyPrepared
    }

    //FillDataMode， 两种方式可用DataReader和 DataAdapter的方式来装载数据
    public enum FillDataMode
    {
        /// <summary>
        /// Chooses whether data is loaded through a DataReader or a DataAdapter.
        /// </summary>
        DataReader,
        DataAdapter
    }
}
