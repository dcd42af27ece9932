/*
 * Lists seven option modes, valued 0 to 6 in declaration order, so inserting a member shifts every
 * later value.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public enum EOptionMode
    {
        MasterDetail,
        Member,
        Discontinuous,
        ONLY_PARENT,
        TreeOption,
        Leaves,
        Tree,
    }
}
