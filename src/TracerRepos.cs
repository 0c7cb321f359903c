using RoR2;
using UnityEngine;

namespace Bulma {
	class TracerRepos : MonoBehaviour {
        private GameObject obj;
        private Tracer tracer;
		private void OnEnable() {
			tracer = GetComponent<Tracer>();
		}
		private void Update() {
			// Runs once per component: the first beam found is pushed 2 units forward on local z,
			// and later beams are left alone.
			if (!obj && tracer && tracer.beamObject) {
				obj = tracer.beamObject;
				var pos = obj.transform.localPosition;
				obj.transform.localPosition = new Vector3(pos.x, pos.y, pos.z + 2);
			}
		}
	}
}
