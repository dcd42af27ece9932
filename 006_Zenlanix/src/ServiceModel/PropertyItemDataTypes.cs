/*
 * Enumerates seven value kinds, numbered from String at zero through Url.
 */
using System;

namespace Zenlanix.ServiceModel
{
    public enum PropertyItemDataTypes
    {
        String = 0,
        Integer,
        Float,
        DateTime,
        UtcDateTime,
        Boolean,
        Url,
    }
}
