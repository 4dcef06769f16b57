/*
 * Forwards dirty-marking and asset creation to an optional IUnityEditor; while UnityEditor is
 * unset, both calls do nothing.
 */
using System;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game
{
    public class Editor
    {
        public IUnityEditor UnityEditor { get; set; }
		
		internal void SetDirty(UnityEngine.Object o)
		{
            if (UnityEditor != null)
            {
                UnityEditor.SetDirty(o);
            }
		}

		internal void CreateAsset(UnityEngine.Object o, string path)
		{
		    if (UnityEditor != null)
		    {
                UnityEditor.CreateAsset(o, path);
		    }
		}
    }

}
