/*
 * Holds the layout of an electric circuit: prefabs, a waypoint array, an array of begin-link-end
 * triples, and the enter and exit objects. Two lazy properties return the child objects named
 * Links and WayPoints. If a child does not exist, the property creates it under this transform at
 * local origin, so links and waypoints get a fixed parent.
 */
using UnityEngine;

public class CircuitElectrick : MonoBehaviour {
    [HideInInspector]
    public GameObject linksFather
    {
        get
        {
            // Unity's null check also reports a destroyed object, so a deleted child is looked up
            // again or recreated on the next access.
            if (_linksFather == null)
            {
                Transform temp = transform.FindChild("Links");
                if (temp == null)
                {
                    _linksFather = new GameObject("Links");
                    _linksFather.transform.parent = this.transform;
                    _linksFather.transform.localPosition = Vector3.zero;
                }
                else
                    _linksFather = temp.gameObject;
            }
            return _linksFather;
        }
    } private GameObject _linksFather;

    [HideInInspector]
    public GameObject wayPointFather
    {
        get
        {
            if (_wayPointsFather == null)
            {
                Transform temp = transform.FindChild("WayPoints");
                if (temp == null)
                {
                    _wayPointsFather = new GameObject("WayPoints");
                    _wayPointsFather.transform.parent = this.transform;
                    _wayPointsFather.transform.localPosition = Vector3.zero;
                }
                else
                    _wayPointsFather = temp.gameObject;
            }
            return _wayPointsFather;
        }
    } private GameObject _wayPointsFather;

    [System.Serializable]
    public class wayPointLinked
    {
        public GameObject begin;
        public GameObject link;
        public GameObject end;

        public wayPointLinked() { }

        public wayPointLinked(GameObject begin, GameObject link, GameObject end)
        {
            this.begin = begin;
            this.link = link;
            this.end = end;
        }
    }

    [HideInInspector]
    public bool managed = false;

    public GameObject waypointPrefab;
    public GameObject linkPrefab;
    public GameObject enterPrefab;
    public GameObject exitPrefab;

    public GameObject[] wayPointTab = new GameObject[0];
    public wayPointLinked[] linkedWayPointTab = new wayPointLinked[0];

    public GameObject enter;
    public GameObject exit;
}
