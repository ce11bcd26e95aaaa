using System;
using System.Collections.Generic;

using UnityEngine;


// Cell managing the navigation of a volume
public class NavCell {
	public Vector3 position;
	public float size;
	public bool ocluded;

	public NavCell () {
		position = Vector3.zero;
		size = 0;
		// The default cell counts as occluded.
		ocluded = true; // dirty hack to hide the repr
	}

	public NavCell (Vector3 position, float size, bool ocluded) {
		this.position = position;
		this.size = size;
		this.ocluded = ocluded;
	}

	public override string ToString () {
		return "NavCell at: " + position + (ocluded ? " Occluded" : string.Empty);
	}
}


// ExecuteInEditMode component
[ExecuteInEditMode]
public class NavVolume : MonoBehaviour
{
	// Property of area sizes
	public Vector3 Size {
		get {
			if (oppositeCorner == null) {
				return Vector3.zero;
			}
			// This is this corner minus the opposite corner, so components can be negative.
			// InitializeCells takes absolute values.
			return transform.position - oppositeCorner.position;
		}
	}
	public int Length {
		get {
			if (cells == null) {
				return 0;
			}
			return cells.Length;
		}
	}

	// Aliases of area sizes
	public int Scale = 2;
	public Transform oppositeCorner;

	// Special logic on ocluded regions
	public bool invertedRepresentation;

	// Physics layers to ignore
	public LayerMask ignoreLayers;

	// Path found, actually just a list of cells
	public List<NavCell> path;

	// Count of cells in each dimension
	private int xN, yN, zN;
	// Array of the cells and their occlusion points
	private NavCell[] cells;

	// Property of the cells array indexed by the key
	public NavCell this[int key] {
		get {
			return cells[key];
		}
	}
	// Property of the cells array indexed by the vector
	public NavCell this[int xkey, int ykey, int zkey] {
		get {
			// Flat key is x + y*xN + z*xN*yN. With xN=3 and yN=4, (1,2,1) gives 1+6+12 = 19.
			int key = xkey + ykey * xN + zkey * xN * yN;
			if (key >= 0 && key < Length) {
				return cells[key];
			} else return null;
		}
	}

	public void InitializeCells() {
		// The cast applies before the division, and integer division drops partial cells. A size
		// of 7.5 with Scale 2 gives 7 / 2 = 3 cells.
		xN = (int) Mathf.Abs (Size.x) / Scale; 
		yN = (int) Mathf.Abs (Size.y) / Scale; 
		zN = (int) Mathf.Abs (Size.z) / Scale; 

		//initilize the cells organized from left to right, top to bottom
		cells = new NavCell[xN * yN * zN];
		for (int i = 0; i < xN; i++) {
			for (int j = 0; j < yN; j++) {
				for (int k = 0; k < zN; k++) {
					//get the key
					int key = i + j * xN + k * xN * yN;

					//get the position
					Vector3 position = transform.position + new Vector3 (
						i * Scale + Scale / 2.0f, 
						j * Scale + Scale / 2.0f,
						k * Scale + Scale / 2.0f
						);
					
					// A cell is occluded when the sampled ground height reaches its lower face. A
					// miss returns 0, so the bottom layer is always occluded.
					bool occlusion = (SampleHeight(position) >= j*Scale);
					
					cells[key] = new NavCell (position, Scale, occlusion);
				}
			}
		}
	}
		
	// Finds the ground near a point in the volume and returns its height
	private float SampleHeight (Vector3 position) {
		float rayLength = oppositeCorner.transform.position.y - transform.position.y; // Maximum ray length, scales with the height of the volume (which should be the RAIN character height)
		position.y = oppositeCorner.transform.position.y;
		RaycastHit hit;
		if (Physics.Raycast (position, -Vector3.up, out hit, rayLength, ~ignoreLayers)) {
			// Converts hit distance into height above the bottom of the volume.
			return rayLength - hit.distance;
		}
		return 0;
	}
}
