/*
 * Rebuilds this object's children as tagged waypoints, one per road point, whenever Path is set to
 * a non-null road.
 */
using UnityEngine;
using Candlelight;
using Mimenia.SDK.Road;

public class PathPointCreator : MonoBehaviour {
	[ SerializeField ]
	[ PropertyBackingField ( "Path" ) ]
	private RoadBase path;
	public RoadBase Path {
		get {
			return null;
		}
		set {
			if ( value == null ) {
				return;
			}
			path = null;
			Generate ( value );
		}
	}

	private void Generate ( RoadBase _path ) {
		// Runs backwards so each destruction leaves unvisited child indices unchanged.
		for ( var j = transform.childCount - 1; j >= 0; j-- ) {
			var point = transform.GetChild ( j ).gameObject;
			DestroyImmediate ( point );
		}
		var i = 1;
		foreach ( RoadPoint roadPoint in _path.InitPoints ) {
			var go = new GameObject ();
			go.transform.SetParent ( transform , false );
			go.transform.position = roadPoint.PointToWorld3D;
			// Names count from 1: the third point becomes "Point 3".
			go.name = "Point " + i ++;
			go.tag = "waypoint";
		}
	}
}
