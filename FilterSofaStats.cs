/*
 * Serializable set of sofa filter selections. Each field is a list, so several values can be
 * chosen for each criterion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct FilterSofaStats
{
    public List<string>      maker;
    public List<string>      type;
    public List<string>      furniture_group;
    public List<string>      furniture_form;
    public List<string>      transformation_type;
    public List<string>      furniture_style;
}
