/*
 * Places icons along a horizontal compass strip according to where each target lies relative to
 * the player. Start builds eight fixed direction markers in poles, and Add clones icons into
 * waypoints. Every frame, Update calls SetPosition for each entry in both dictionaries.
 * SetPosition turns the target's bearing in the player's local frame into an x offset scaled by
 * width, and hides icons that fall behind the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace CALTADEX {
    public class CompassBar : MonoBehaviour {

        public Transform player;

        [Space]
        public Transform north;

        public Transform south;

        public Transform east;

        public Transform west;

        public Transform northEast;

        public Transform northWest;

        public Transform southEast;

        public Transform southWest;

        /// <summary>
        /// Half the strip's span in local x. A target straight ahead maps to 0 and one straight
        /// behind maps to plus or minus width. Start sets it from the RectTransform width minus
        /// width_offset.
        /// </summary>
        private float width;

        [Space]
        public Transform container;

        [Space]
        public Dictionary<string,Waypoint> waypoints = new Dictionary<string,Waypoint>();

        /// <summary>
        /// Direction markers keyed by the names SetPoles looks up. Each marker targets the player
        /// itself, so its bearing comes only from the offset vector SetPoles passes.
        /// </summary>
        public Dictionary<string,Waypoint> poles = new Dictionary<string,Waypoint>();

        private float width_offset = 15;

        // Use this for initialization
        void Start() {

            width = GetComponent<RectTransform>().sizeDelta.x - width_offset;


            // Each marker needs a CanvasGroup on its own transform, because SetPosition fades it
            // through grp.
            poles.Add("north",new Waypoint{icon = north,target = player,obj = north,grp = north.GetComponent<CanvasGroup>()});
            poles.Add("south",new Waypoint{icon = south,target = player,obj = south,grp = south.GetComponent<CanvasGroup>()});
            poles.Add("east",new Waypoint{icon = east,target = player,obj = east,grp = east.GetComponent<CanvasGroup>()});
            poles.Add("west",new Waypoint{icon = west,target = player,obj = west,grp = west.GetComponent<CanvasGroup>()});

            poles.Add("northEast",new Waypoint{icon = northEast,target = player,obj = northEast,grp = northEast.GetComponent<CanvasGroup>()});
            poles.Add("northWest",new Waypoint{icon = northWest,target = player,obj = northWest,grp = northWest.GetComponent<CanvasGroup>()});
            poles.Add("southEast",new Waypoint{icon = southEast,target = player,obj = southEast,grp = southEast.GetComponent<CanvasGroup>()});
            poles.Add("southWest",new Waypoint{icon = southWest,target = player,obj = southWest,grp = southWest.GetComponent<CanvasGroup>()});

            SetPoles();
        }

        // Update is called once per frame
        public void Update() {
            SetPoles();

            if (waypoints.Count > 0)
            {
                // The keys are copied first because SetPosition writes each waypoint back through
                // the indexer, and that would invalidate an enumerator over the live dictionary.
                List<string> keys = new List<string>(waypoints.Keys);
                foreach(string key in keys)
                {
                    SetPosition(key,Vector3.zero);
                }
            }
        }

        private void SetPoles()
        {
            SetPosition("north",Vector2.up,true);
            SetPosition("south",Vector2.down,true);
            SetPosition("east",Vector2.right,true);
            SetPosition("west",Vector2.left,true);

            SetPosition("northEast",Vector2.up + Vector2.right,true);
            SetPosition("northWest",Vector2.up + Vector2.left,true);
            SetPosition("southEast",Vector2.down + Vector2.right,true);
            SetPosition("southWest",Vector2.down + Vector2.left,true);
        }

        private void SetPosition(string key,Vector3 additional, bool pole = false)
        {
            Waypoint waypoint = null;
            if (pole)
            {
                if (!poles.TryGetValue(key, out waypoint))
                {
                    return;
                }
            }
            else
            {
                if (!waypoints.TryGetValue(key, out waypoint))
                {
                    return;
                }
            }

            if (waypoint == null || waypoint.target == null)
                return;

            Vector3 position = player.InverseTransformPoint(waypoint.target.position+additional);
            // Atan2(x, y) measures from the player's local +y axis toward +x, giving radians in
            // [-π, π].
            float angle = Mathf.Atan2(position.x, position.y);
            // This gives x = width·angle/π. For example, with width 300, an angle of π/2 gives 150
            // and an angle of -π gives -300, so the strip covers the whole circle.
            var pos = Vector3.right * (width*2) * angle  / (2 * Mathf.PI);

            if (waypoint.obj != null)
                waypoint.obj.localPosition = new Vector3(pos.x, waypoint.obj.localPosition.y,0);

            if (waypoint.grp != null)
            {
                // 1.58 is just over π/2 (about 1.5708), so anything more than 90° to either side
                // counts as behind. Kill(true) completes each fade at once, so alpha snaps to 0 or
                // 1 in the same frame.
                if (angle < -1.58f || angle > 1.58f)
                {
                    waypoint.grp.DOFade(0,0.3f).Kill(true);
                }
                else if(waypoint.grp.alpha < 1f)
                {
                    waypoint.grp.DOFade(1,0.6f).Kill(true);
                }
            }

            if (pole)
            {
                poles[key] = waypoint;
            }else{
                waypoints[key] = waypoint;
            }
        }

        public bool Add(string key,Waypoint waypoint,bool fade_in = true)
        {
            if (waypoints.ContainsKey(key))
                return false;

            // The icon field is a template. obj is its clone, parented under container without
            // keeping world position, and the clone must carry a CanvasGroup.
            waypoint.obj = Instantiate(waypoint.icon, container,false);
            waypoint.grp = waypoint.obj.GetComponent<CanvasGroup>();
            waypoint.grp.alpha = 0;
            waypoints.Add(key,waypoint);

            if (fade_in)
            {
                // This paused sequence fades out and back in over 0.8 s and loops four times,
                // giving four blinks. It starts only after the 1 s delay plus 1 s fade-in below
                // have finished.
                var seq = DOTween.Sequence().Pause();
                seq
                .Append(waypoint.grp.DOFade(0,0.4f));
                seq
                .Append(waypoint.grp.DOFade(1,0.4f))
                .SetLoops(4);

                waypoint.grp.DOFade(1,1f)
                .SetDelay(1f).OnComplete(() => seq.Play());
            }else
            {
                waypoint.grp.alpha = 1;
            }

            return true;
        }

        public Waypoint Get(string key)
        {
            Waypoint waypoint = null;
            waypoints.TryGetValue(key,out waypoint);

            return waypoint;
        }

        public bool SetColor(string key,Color color)
        {
            Waypoint waypoint = null;
            if (waypoints.TryGetValue(key, out waypoint))
            {
                // Recolors the Text on the cloned icon. An unknown key changes nothing.
                waypoint.obj.GetComponent<Text>().color = color;
            }

            return false;
        }

        public void Clear() {

            waypoints.Clear();

            // Destroy is deferred to the end of the frame, so the children stay enumerable during
            // the loop. Every child of container is removed, not just waypoint clones.
            foreach(Transform child in container) {
                Destroy(child.gameObject);
            }
        }

        public bool Remove(string key) {

            Waypoint target_waypoint = null;
            waypoints.TryGetValue(key,out target_waypoint);

            if (target_waypoint != null)
            {
                // The entry is dropped from the dictionary first so Update stops moving it.
                // Kill(true) completes the fade immediately, so alpha drops to 0 and OnComplete
                // destroys the clone within this call.
                waypoints.Remove(key);

                target_waypoint.grp.DOFade(0,1)
                .OnComplete(() => {Destroy(target_waypoint.obj);}).Kill(true);
                return true;
            }

            return false;
        }

    }
}
