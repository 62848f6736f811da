/*
 * One directed edge from BaseNodeGuid to TargetNodeGuid, labelled by PortName.
 */
using System;
using UnityEngine;

[Serializable]
public class NodeLinkData
{
    public string BaseNodeGuid;
    public string PortName;
    public string TargetNodeGuid;
}
