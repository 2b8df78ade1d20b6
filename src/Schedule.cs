using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ticks every registered ScheduleItemBase each frame from one shared static list.
/// </summary>
public class Schedule : MonoBehaviour 
{
	// Weak references, so an item that nothing else holds can be collected and its finaliser run.
	private static List<System.WeakReference<ScheduleItemBase>> list = new List<System.WeakReference<ScheduleItemBase>>();

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Items must not register or unregister during this loop, or the enumerator throws. The lock
		// holds a finaliser's UnRegister back until the loop ends.
		lock (list)
		{
			foreach (var weak in list)
			{
				ScheduleItemBase item;
				if (weak.TryGetTarget(out item))
					item.Update(Time.deltaTime);
			}
		}
	}

	public static void Register(ScheduleItemBase item)
	{
		if(item == null)
			return;

		lock (list)
			list.Add(new System.WeakReference<ScheduleItemBase>(item));
	}

	public static void UnRegister(ScheduleItemBase item)
	{
		if(item == null)
			return;

		// The finaliser calls this after its weak reference is cleared, so dead entries go too.
		ScheduleItemBase target;
		lock (list)
			list.RemoveAll(weak => !weak.TryGetTarget(out target) || target == item);
	}
}

/// <summary>
/// Instances add themselves on construction and remove themselves from the finaliser, which runs
/// once nothing else holds them.
/// </summary>
public class ScheduleItemBase 
{
	public ScheduleItemBase()
	{
		Schedule.Register(this);
	}

	~ScheduleItemBase()
	{
		Schedule.UnRegister(this);
	}

	public virtual void Update(float dt)
	{
	}
}
