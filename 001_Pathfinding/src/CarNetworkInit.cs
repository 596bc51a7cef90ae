/*
 * Turns the NetworkRigidbody on only for remote copies of this photon-instantiated object and adds
 * a _Remote suffix to their names.
 */
using UnityEngine;

public class CarNetworkInit : Photon.MonoBehaviour {
public NetworkRigidbody m_NRB;

void Awake () {
	m_NRB = GetComponent<NetworkRigidbody>();
}

void OnPhotonInstantiate(PhotonMessageInfo msg) {
	if ( photonView.isMine)
	{
		m_NRB.enabled = false;
	} else {
		name += "_Remote";
		m_NRB.enabled = true;
	}
}

}
