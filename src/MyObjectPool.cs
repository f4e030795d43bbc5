using System;
using System.Collections.Generic;
using UnityEngine;


public class MyObjectPool : MonoBehaviour
{
	// each type of prefab will have its own pool
	[Serializable]
	public class StartupPool
	{
		public int size;
		public GameObject prefab;
	}

	// for fast access
	public static MyObjectPool instance;

	// your may not want to pull stuff right away so you can set this to zero in that case
	public StartupPool[] startupPools;

	// to chake which pool object are comming from
	private Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();

	// to chack official prefab for spawned objects
	private Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

	// sets the static instance to this object
	void Awake ()
	{
		instance = this;
		//going to spanw pools in Awake..... you may want to spawm later at run time
		CreateStartupPools ();
	}

	// goes through and creates the pools
	private void CreateStartupPools ()
	{
		// make sure we have pools to create
		if(startupPools != null && startupPools.Length > 0)
		{
			// itterate throught them all
			for(int i = 0; i < startupPools.Length; i++)
			{
				// create the pool
				CreatePool(startupPools[i].prefab, startupPools[i].size);
			}
		}
	}

	// creates a pool if one has not been created for this prefab
	private void CreatePool (GameObject prefab, int initialPoolSize)
	{
		//make sure we don't have a null prefab
		if(prefab != null)
		{
			//ifthe dictionary has already got a list...then it already prepared for this prefab
			if(!pooledObjects.ContainsKey(prefab))
			{
				// Objects are keyed by the prefab reference itself, so a second startup entry with
				// the same prefab is ignored and its size is lost.
				List<GameObject> newPool = new List<GameObject>();
				
				//add the pool to the pool dictionary
				pooledObjects.Add(prefab, newPool);

				// make sure their are initial pool size
				if(initialPoolSize > 0)
				{ 
					// this is used when prefabs are cloned
					// the will take on the prefabs activity state at the time of cloning
					// so we need to disable it to start with
					bool oldPrefabState = prefab.activeSelf;
					// The prefab is deactivated before cloning so every clone starts inactive and
					// stays hidden until Spawn activates it.
					prefab.SetActive(false);

					// Spawn new objects and add them to the pool
					while(newPool.Count < initialPoolSize)
					{
						// The loop fills up to initialPoolSize, so a size of 3 makes exactly three
						// clones; zero or negative sizes make an empty pool that still counts as
						// pooled.
						GameObject obj = (GameObject)GameObject.Instantiate(prefab);
                        
                        Transform transformScripts = obj.transform;
                        // Clones are parented under the pool object so Clean can find and destroy
                        // them through its children.
                        transformScripts.parent = transform;
                        transformScripts.localScale = Vector3.one;

						// A pooled object is in this list only while idle; Spawn removes it and
						// Recycle puts it back.
						newPool.Add(obj);
					}

					// from  the "this object can change  state" comment above
					prefab.SetActive(oldPrefabState);
				}
			}
		}
	}

	// returns a GameObject based on the prefab
	public GameObject Spawn (GameObject prefab)
	{ 
		return Spawn (prefab, this.transform);
	}

	// returns a GameObject based on the prefab
	public GameObject Spawn (GameObject prefab, Transform parent)
	{ 
		return Spawn (prefab, parent, Vector3.zero);
	}

	// returns a GameObject based on the prefab
	public GameObject Spawn (GameObject prefab, Transform parent, Vector3 position)
	{ 
		return Spawn (prefab, parent, position, Vector3.one);
	}

	// returns a GameObject based on the prefab
	public GameObject Spawn (GameObject prefab, Transform parent, Vector3 position, Vector3 scale)
	{ 
		return Spawn (prefab, parent, position, scale, new Quaternion());

	}

	// returns a GameObject based on the prefab
	public GameObject Spawn (GameObject prefab, Transform parent, Vector3 position, Vector3 scale, Quaternion rotation)
	{ 
		// more fun with lists
		List<GameObject> pool;

		// check if we have a corresponding pool
		// then run the bellow if true
		if(pooledObjects.TryGetValue(prefab,out pool))
		{
			// make sure we have a holding variable so i can use it across the if blocks
			GameObject spawnObj = null;

			// Setting the game objects state to enable
			if(pool.Count > 0)
			{
				// while loop has 2 arguments
				// 1 - spawnObj == null // make sure there is a spawn object
				// 2 - spawndObj.Count // make sure we have object in the pool
				// the reason for this is because if object has been destroyed at any point spawnedObject == null
				// so we want to continue to the next member in the list
				// I wrote the check for if the object is destroyed but than decided that 
				// so instead of checking we just run the while loop
				while(spawnObj == null && pool.Count > 0)
				{
					// get the 1st elemnet (0)
					spawnObj = pool[0];
					// pushing all the members up by 1, so that 
					// member 1 becomes memeber 0
					pool.RemoveAt(0);
				}

				// Destroyed pool members compare equal to null in Unity, so the loop above skips
				// them; if all were destroyed, execution falls through to cloning a fresh object.
				if(spawnObj != null)
				{
                    Transform transformScripts = spawnObj.transform;
					// set parent
                    transformScripts.parent = parent;
					// set position
                    transformScripts.localPosition = position;
					// set scale
                    transformScripts.localScale = scale;
					// using SetActive over enabled as it cover more
					// by writing spawnObj.SetActive(true) it also enables spawnObj.renderer
					spawnObj.SetActive(true);

					// add to spawndPool so we can grab the official obj from the pool
					// for when we want to remove it
					spawnedObjects.Add(spawnObj, prefab);
					// The spawned map must hold each live object once; spawning an object already
					// in it would throw on Add.
					return spawnObj;
				}
			}

			// if here there are no objects avalibale in the pool
			// so we clone one 
			// as we cannot call spawn as this would lead to an infinite loop
			spawnObj = (GameObject)GameObject.Instantiate(prefab);
            // set parent
            Transform tScripts = spawnObj.transform;
            // Objects cloned here are tracked in the spawned map, so Recycle returns them to the
            // pool and the pool can grow beyond its startup size.
            tScripts.parent = parent;
			// set position
            tScripts.localPosition = position;
			// set scale
            tScripts.localScale = scale;
			// need to add to
			spawnedObjects.Add (spawnObj, prefab);
			// Unlike the reused path, this clone keeps the prefab's current active state rather
			// than being activated.
			return spawnObj;
		}
		// if we have no pool
		else
		{
			// clone it
			GameObject newObj = (GameObject)GameObject.Instantiate(prefab);
            // Without a pool the object is not tracked, so Recycle later destroys it instead of
            // keeping it.
            Transform tForScripts = newObj.GetComponent<Transform>();
			// set parent
            tForScripts.parent = parent;
			// set position
            tForScripts.localPosition = position;
			// set scale
            tForScripts.localScale = scale;

			// Rotation is not applied on any path, so the rotation argument currently has no
			// effect.
			return newObj;
		}
	}

	// recycles a game object and puts it in the pool
	public void Recycle (GameObject obj)
	{ 
		// make se we dont have an empty val
		if(obj != null)
		{
			// a hoding prefab var
			GameObject prefab;

			// return the prefab
			if(spawnedObjects.TryGetValue(obj, out prefab))
			{
				// if prefab != null then recycle it
				Recycle(obj, prefab);
			}
			// or destroy it
			else
			{
				// i've chosen to destroy objects we don't have a pool for
				// this can be incaugh if we call spawn with objects that do not have a prefab
				// in this classes list so we dont have to manage there life time

				Destroy(obj);
			}
		}
	}

	// recycles an game object an puts it in the pool
	private void Recycle (GameObject obj, GameObject prefab)
	{
		// put it back in the pool
		pooledObjects[prefab].Add(obj);
		
		// remover it from the spawned list
		spawnedObjects.Remove(obj);
		
		// set parent
        Transform t = obj.transform;
        // Reparenting under the pool keeps idle objects out of the scene hierarchy they were used
        // in and in reach of Clean.
        t.parent = this.transform;
		//-set rest scales
        t.localPosition = Vector3.zero;
		// reset local scale
		t.localScale = Vector3.one;

        // Tweens added during use are removed so a reused object does not resume an old movement
        // or fade.
        TweenPosition twP = obj.GetComponent<TweenPosition>();
        if ( twP )
            Destroy( twP );

        TweenAlpha twA = obj.GetComponent<TweenAlpha>();
        if ( twA )
            Destroy( twA );
        
        // A label faded by a removed TweenAlpha would otherwise come back partly transparent.
        UILabel lb = obj.GetComponent<UILabel>();
        if ( lb )
            lb.alpha = 1;

		// set inactive to true
		obj.SetActive(false);
	}

	// here just to remove items from the pool
	public void Clean ()
	{
		// clear our objects
		if (pooledObjects != null)
			pooledObjects.Clear();
		// After Clean both maps are null, so any later Spawn or Recycle on this pool throws.
		pooledObjects = null;
		// clear our spawned objects
		if (spawnedObjects != null)
			spawnedObjects.Clear();
		spawnedObjects = null;

		// destroy all children
		int len = transform.childCount;
		// Destroy is deferred to the end of the frame, so the child count and indices stay stable
		// during this loop.
		for (int i = 0; i < len; i++) {
			Destroy(transform.GetChild(i).gameObject);
		}
		// Detaching lets the children leave this transform at once even though their destruction
		// is deferred.
		transform.DetachChildren();
	}

	void OnDestroy ()
	{ 
		// Cleared first so other scripts stop reaching this pool while it is being torn down.
		instance = null;

		Clean ();

		// Unloads assets no longer referenced once the pooled clones are gone.
		Resources.UnloadUnusedAssets ();
	}
}
