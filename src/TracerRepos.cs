/*
 * Once the tracer's beam object exists, moves its local position 2 units along z, once per
 * component.
 */
using RoR2;
using UnityEngine;

namespace Bulma {
	class TracerRepos : MonoBehaviour {
        private GameObject beam;
        private Tracer tracer;
		private void OnEnable() {
			tracer = GetComponent<Tracer>();
		}
		private void Update() {
			if (!beam && tracer && tracer.beamObject) {
				beam = tracer.beamObject;
				var pos = beam.transform.localPosition;
				beam.transform.localPosition = new Vector3(pos.x, pos.y, pos.z + 2);
			}
		}
	}
}
