/*
 * Pairs a stored object with a flag recording whether it came from Resources.
 */
using UnityEngine;
using UnityEngine.UI;

public struct SavedObject 
{
	public object savedObject;
	public bool fromResources;

	public SavedObject(object _savedObject, bool _fromResources)
	{
		savedObject = _savedObject;
		fromResources = _fromResources;
	}
}
