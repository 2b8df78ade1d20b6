using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ticks every registered ScheduleItemBase each frame from one shared static list.
/// </summary>
public class Schedule : MonoBehaviour 
{
	private static List<ScheduleItemBase> list = new List<ScheduleItemBase>();

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Items must not register or unregister during this loop, or the enumerator throws.
		foreach (var item in list)
		{
			item.Update(Time.deltaTime);
		}
	}

	public static void Register(ScheduleItemBase item)
	{
		if(item == null)
			return;

		list.Add(item);
	}

	public static void UnRegister(ScheduleItemBase item)
	{
		if(item == null)
			return;

		list.Remove(item);
	}
}

/// <summary>
/// Instances add themselves on construction and remove themselves only from the finaliser.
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
