/*
 * Tags a victim with one attacker, for the roll made when it dies.
 */
using UnityEngine;

namespace Bulma {
    class BulmaDamageHolder : MonoBehaviour {
        public GameObject attacker;
    }
}
