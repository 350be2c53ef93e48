/*
 * Singleton component that caches model objects by name: stored models are reparented under it,
 * reset to a local identity transform and deactivated, and callers get active clones through
 * GetInstance. Every static method goes through the instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wow.Common.WebRequests
{
	public class ModelStorage : MonoBehaviour
	{
		protected static ModelStorage instance { get; private set; }

		public Dictionary<string, GameObject> models = new Dictionary<string, GameObject>();

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else if (!instance.Equals(this))
			{
				// A second ModelStorage destroys its own game object, and the first stays the
				// instance.
				Destroy(gameObject);
			}
			// Unity applies DontDestroyOnLoad only to root objects.
			if (transform.parent == null)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		public static GameObject GetModel(string modelName)
		{
			if (instance.models.ContainsKey(modelName))
			{
				return instance.models[modelName];
			}
			return null;
		}
		
		public static GameObject GetInstance(string modelName)
		{
			GameObject gameObject = GetModel(modelName);
			if (gameObject == null) { return null; }
			// The template is activated just for copying so the clone starts active, then
			// deactivated again.
			gameObject.gameObject.SetActive(true);
			GameObject newObj = Instantiate(gameObject);
			// The instance id keeps clone names distinct, e.g. Sofa_-1234.
			newObj.name = $"{gameObject.name}_{newObj.GetInstanceID()}";
			gameObject.gameObject.SetActive(false);
			return newObj;
		}

		public static GameObject AddModel(string modelName, GameObject model)
		{
			if (model == null) { return null; }
			// For an existing key, a null slot takes the new model, a different model is
			// destroyed, and the stored entry is returned either way.
			if (instance.models.ContainsKey(modelName))
			{
				if (instance.models[modelName] == null)
				{
					instance.models[modelName] = model;
				}
				else if (!instance.models[modelName].Equals(model))
				{
					Destroy(model);
				}
			}
			else
			{
				model.transform.SetParent(instance.transform);
				model.transform.localPosition = Vector3.zero;
				model.transform.localRotation = Quaternion.identity;
				model.transform.localScale = Vector3.one;
				model.gameObject.SetActive(false);
				instance.models.Add(modelName, model);
			}
			return instance.models[modelName];
		}

		public static void RemoveModel(string modelName)
		{
			if (instance.models.ContainsKey(modelName))
			{
				if (instance.models[modelName] != null)
				{
					Destroy(instance.models[modelName]);
				}
				instance.models.Remove(modelName);
			}
		}

	}
}
