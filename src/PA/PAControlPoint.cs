using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace PA
{
    /// <summary>
    /// Creates an anchor in for the path editing using a transform in the scene.
    /// </summary>
    [ExecuteInEditMode]
    public class PAControlPoint : MonoBehaviour 
    {
        #region Variables

        [SerializeField]
        private PAPath _Path;

        private Transform _tCachedTransform;

        #endregion

        #region Properties

        /// <summary>
        /// This property finds the path to which this anchor belongs.
        /// This will be returned by both "cachedPath" and "path".
        /// </summary>
        public PAPath path
        {
            get
            {
                // The bool conversion uses Unity's destroyed-object check, so a destroyed path
                // is looked up again.
                if (!_Path)
                {
                    // Scans every path in the scene, which is costly, so the result is cached in
                    // _Path.
                    _Path = PAPath.GetPathWithHandle(this);
                    
                }

                return _Path;
            }
        }

        /// <summary>
        /// Returns the cached transform of this anchor.
        /// A convenience function, this updates and caches the transform once and all should use the cached version from then on.
        /// </summary>
        public Transform cachedTransform
        {
            get
            {
                if (_tCachedTransform == null)
                {
                    _tCachedTransform = transform;
                }

                return _tCachedTransform;
            }
        }

        #endregion

        #region public Functions

        /// <summary>
        /// Awake this instance.
        /// Find the parent path and cache the transform.
        /// </summary>
        public virtual void Awake()
        {
            //In case this is instantiated, find the path.
            _Path = PAPathUtilities.GetComponentInParents<PAPath>(gameObject);
            // Cached because Update reads the position every frame.
            _tCachedTransform = transform;

        }

        /// <summary>
        /// If this anchor moves, update the looped paths
        /// </summary>
        public virtual void Update()
        {
            if(_Path == null || _tCachedTransform == null)
            {
                // Re-runs Awake so that points created or deserialized in edit mode get their path
                // and transform.
                Awake();
            }

            // A point outside any path has none to mark; its move is seen once it is in one.
            if (_Path != null && lastPosition != _tCachedTransform.position)
            {
                lastPosition = _tCachedTransform.position;
                // Marks the path instead of rebuilding it, so several points moving in one frame
                // cause only one rebuild.
                _Path.pathNeedsUpdating = true;
            }
        }

        public virtual void ForceUpdate()
        {
            // Resetting the stored position makes Update see a change and flag the path, unless
            // the point sits exactly at the origin.
            lastPosition = Vector3.zero;
            Update();
        }

        /// <summary>
        /// Adds an icon to the line
        /// </summary>
        public virtual void OnDrawGizmos()
        {
            Gizmos.DrawIcon(_tCachedTransform.position, "PAPath/PAControlPoint.png", PAPath.use3DGizmos);
        }

        #endregion

        /// <summary>
        /// Called when this anchor object is destroyed (via code or via hierarchy).
        /// </summary>
        private void OnDestroy()
        {
            //Make certain the path has the correct number of anchors by removing the anchor.
            if (_Path)
            {
                // Removes this point from the path and renames the rest, so the indices stay
                // contiguous.
                _Path.controlPointsObjects.Remove(this.gameObject);

                _Path.CleanAndRenameControlPointObjects();
            }
            

        }

        #region Position change detection

        //Variable used for checking changes
        private Vector3 lastPosition;

        #endregion

    }

}
