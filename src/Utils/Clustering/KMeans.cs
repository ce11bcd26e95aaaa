/*
 * Plain k-means over 2D points. Centroids are seeded evenly along the diagonal of the points'
 * bounding box. The loop then alternates between assigning each point to its nearest centroid and
 * moving each centroid to its cluster's mean. It stops when no centroid moves or after maxSteps
 * passes, returning one point list per centroid in seed order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Clustering
{
    public class KMeans
    {
        public List<List<Vector2>> DoKMeans(List<Vector2> points, int clusterCount, int maxSteps = 100)
        {
            List<Vector2> centroids = InitialCentroids(clusterCount, points);
            if (centroids == null)
            {
                // Null or empty input yields null, so callers must check before indexing.
                return null;
            }
            List<Vector2> previousCentroids;
            List<List<Vector2>> clusters;
            int i = 0;
            do
            {
                // The loop stops once no centroid moved at all, or after maxSteps passes.
                previousCentroids = centroids;
                // The returned clusters are built from the centroids of the last pass, before they
                // were last moved.
                clusters = AssingClusters(points, centroids);
                centroids = CalculateCentroids(clusters);
                i++;
            }
            while (!AreCentroidsSimilar(previousCentroids, centroids) && i < maxSteps);

            return clusters;
        }

        private bool AreCentroidsSimilar(List<Vector2> a, List<Vector2> b)
        {
            for (var i = 0; i < a.Count; i++)
            {
                // The exact test passes once assignments stop changing, because identical clusters
                // produce identical means.
                if (Vector2.Distance(a[i], b[i]) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        private List<List<Vector2>> AssingClusters(List<Vector2> points, List<Vector2> centroids)
        {
            var clusters = new List<List<Vector2>>(centroids.Count);
            for (var i = 0; i < centroids.Count; i++)
            {
                clusters.Add(new List<Vector2>());
            }

            foreach (var point in points)
            {
                int index = GetCloserCentroidIndex(point, centroids);
                clusters[index].Add(point);
            }
            return clusters;
        }

        private List<Vector2> CalculateCentroids(List<List<Vector2>> clusters)
        {
            List<Vector2> centroids = new List<Vector2>(clusters.Count);
            foreach (var cluster in clusters)
            {
                centroids.Add(GetCentroid(cluster));
            }
            return centroids;
        }

        private int GetCloserCentroidIndex(Vector2 point, List<Vector2> centroids)
        {
            int index = 0;
            float closerDistance = Mathf.Infinity;
            for (int i = 0; i < centroids.Count; i++)
            {
                var distance = Distance(point, centroids[i]);
                // The strict comparison sends ties to the lowest centroid index.
                if (distance < closerDistance)
                {
                    closerDistance = distance;
                    index = i;
                }
            }
            return index;
        }

        private float Distance(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b);
        }

        private Vector2 GetCentroid(List<Vector2> points)
        {
            var centroid = Vector2.zero;
            foreach (var point in points)
            {
                centroid += point;
            }
            // An empty cluster gives 0/0, a NaN centroid; NaN distances never compare as smaller,
            // so that cluster stays empty.
            centroid.x /= points.Count;
            centroid.y /= points.Count;
            return centroid;
        }
        private List<Vector2> InitialCentroids(int clusterCount, List<Vector2> points)
        {
            if (points == null || points.Count == 0)
            {
                return null;
            }

            List<Vector2> result = new List<Vector2>(clusterCount);
            var min = new Vector2(points.Min(p => p.x), points.Min(p => p.y));
            var max = new Vector2(points.Max(p => p.x), points.Max(p => p.y));
            for (int i = 0; i < clusterCount; i++)
            {
                // Seeds are spread evenly from min to max; for example, 2 clusters get fractions 0
                // and 1, and 4 clusters get 0, 1/3, 2/3 and 1.
                float perc = i / (clusterCount - 1f);
                result.Add(new Vector2(perc * (max.x - min.x) + min.x, perc * (max.y - min.y) + min.y));
            }
            return result;
        }
    }
}
