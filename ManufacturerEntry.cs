/*
 * Serializable manufacturer record that FabricEntry.Manufacturers looks up by id.
 */
using System;
using UnityEngine;

[Serializable]
public class ManufacturerEntry {
    public string id;
    public string name;
    public string email;
    public string address;
}
