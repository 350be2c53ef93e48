/*
 * Builds a string-keyed lookup of Details from the serialized list when the asset wakes.
 * ToDictionary throws on a duplicate key, so each container key must be unique.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "TextileDetails_default", menuName = "Custom Scriptable Objects/TextileDetails", order = 5)]
public class DetailsDictionary : ScriptableObject
{
    public List<DetailsContainer> detailsList;

    public Dictionary<string, Details> detailsDict;

    private void Awake()
    {
        detailsDict = new Dictionary<string, Details>();
        detailsDict = detailsList.ToDictionary(x => x.key, y => new Details(y.value, y.icon));
    }
}
