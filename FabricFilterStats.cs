/*
 * Filter criteria and fixed vocabularies for fabrics. A serializable struct holds the selections
 * of a multi-criteria fabric filter. Enums list fabric details, care instructions, marketing tags
 * and fabric types. Many enum members carry a System.ComponentModel DescriptionAttribute with
 * display text, because the member names themselves are short words.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

#region FilterFabric

/// <summary>
/// The list fields accept several selected values each, while color holds only one. The four tag
/// flags and available are independent booleans.
/// </summary>
[Serializable]
public struct MultyFilterFabricStats
{
    public List<string>     department;
    public List<string>     collection;
    public List<string>     design;
    public List<string>     fabric;
    public string           color;
    public bool             available;
    public bool             newTag;
    public bool             easycleanTag;
    public bool             hitTag;
    public bool             saleTag;
    /// <summary>
    /// Price bounds packed into a Unity Vector2.
    /// </summary>
    public UnityEngine.Vector2  priceRange;
}

/// <summary>
/// No member has an explicit value, so each one's integer comes from declaration order. Unity
/// serializes enum fields by that integer, so inserting or reordering members changes what saved
/// values mean.
/// </summary>
[Serializable]
public enum FabricDetail 
{
    [Description("подходит для любых форм мебели")]
    формы,

    [Description("повышенная мягкость")]
    мягкость,

    [Description("фактурность")]
    фактурность,

    [Description("легкий блеск")]
    блеск,

    [Description("оптимальное соотношение цены и качества")]
    цена,

    [Description("не требует подбора при выкройке")]
    подбор,

    [Description("высокая износостойкость")]
    износостойкость,

    [Description("простота в уходе, легкость в удалении пятен")]
    уход,

    [Description("тиснение")]
    тиснение,

    [Description("богатая цветовая палитра")]
    палитра,

    [Description("элегантность")]
    элегантность,

    [Description("многообразие сочетаний с однотонными коллекциями")]
    вариативность,

    [Description("деликатная ткань")]
    деликатная,

    [Description("эффект глянца")]
    глянец,
}
[Serializable]
public enum FabricCare
{
    [Description("Сухая чистка")]
    чистка,

    [Description("Беречь от прямых лучей")]
    лучи,

    [Description("Не ближе 40-60 см от источников тепла")]
    тепло,

    [Description("Не использовать абразивные средства")]
    абразив,

    [Description("Не использовать отбеливатель")]
    отбеливатель,

    [Description("Чистка мылом и х/б тканью")]
    мыло,

    [Description("Без отжима")]
    отжим,

    [Description("Влажная уборка")]
    уборка,

    [Description("Химчистка")]
    химчистка,

    [Description("Стирка в машинке при 30 градусах")]
    стирка
}
[Serializable]
public enum FabricTag
{
    [Description("NEW")]
    New,
    [Description("HIT")]
    Hit,
    [Description("SALE")]
    Sale,
    [Description("EASYCLEAN")]
    EasyClean
}
/// <summary>
/// Members whose names join words with an underscore carry a Description with the spaced form. The
/// others, including COMMON and Discount, have none.
/// </summary>
[Serializable]
public enum FabricType
{
    Велюр,
    Бархат,
    Жаккард,

    [Description("Искусственная замша")]
    Искусственная_замша,

    [Description("Искусственная кожа")]
    Искусственная_кожа,

    [Description("Искусственная шерсть")]
    Искусственная_шерсть,

    Микровельвет,
    Микровелюр,
    Микрожаккард,
    Рогожка,
    Терможаккард,
    Флок,
    Шинилл,
    Декор,
    COMMON,
    Discount
}
#endregion // FilterFabric
