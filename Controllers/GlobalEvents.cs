/*
 * Static delegate hooks shared across the app, each starting as an empty lambda so callers can
 * invoke them even when nothing has subscribed.
 */
using System;
using PelraTro.SelteVelCore.Data.Entry;

namespace Controllers
{
	public class GlobalEvents
	{
		public static Action<SofaEntry> SofaEntityUpdatedAction = (sofaEntry) => { };
		public static Action<SofaEntry> SofaModelUpdateAction = (sofaEntry) => { };
		public static Action<SofaEntry> SofaMaterialUpdatedAction = (sofaEntry) => { };

		public static Action<FabricEntry> ShowSofaPartFabricAction = (fabricEntry) => { };
		public static Action UpdateSofa = () => { };
		public static Action HideSofaPartFabricAction = () => { };
	}
}
