/*
 * Plain data holder pairing a numeric sid and price with a name and value.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using UnityEngine;

[DebuggerDisplay("Name {name} : SID {sid} : Price {price}")]
public class Variant {
    
    public int sid;
    public float price;

    public string name;
    public string value;
}
