using System.Collections.Generic;
using UnityEngine;
using Velralix.Common;

/// <summary>
/// Builds the tower from the brick prefabs of the loaded brick skin. The bricks become the
/// builder's children in layer order, bottom layer first, which is the order JengaTower groups
/// them by.
/// </summary>
public class JengaTowerBuilder : Singleton<JengaTowerBuilder> {
    public int m_columnCount = 3;
    public int m_layerCount = 18;

    /// <summary>
    /// The pose of the first brick of the bottom layer; SkinManager sets it from the location's
    /// FirstBrickTarget object.
    /// </summary>
    public Transform m_firstBrickTarget;

    /// <summary>
    /// The prefabs of a skin are the resources in this folder plus the skin name, each named with
    /// a trailing digit, its prefab number.
    /// </summary>
    public string m_brickPrefabsPath = "Bricks/";

    private List<GameObject> m_brickPrefabs = new List<GameObject>();
    private Transform m_transform;

    public Transform Transform {
        get {
            if (m_transform == null) {
                m_transform = transform;
            }

            return m_transform;
        }
    }

    public void FillBrickPrefabs(string brickTypeName) {
        m_brickPrefabs.Clear();
        m_brickPrefabs.AddRange(Resources.LoadAll<GameObject>(m_brickPrefabsPath + brickTypeName));

        if (m_brickPrefabs.Count == 0) {
            Debug.LogError("FillBrickPrefabs() No brick prefabs for " + brickTypeName);
        }
    }

    /// <summary>
    /// Each layer is turned 90 degrees from the one below about the tower's vertical axis, and its
    /// bricks lie side by side one brick width apart; every brick is a random prefab of the skin.
    /// </summary>
    public void BuildTower() {
        RemoveBricks();

        BoxCollider box = m_brickPrefabs[0].GetComponent<BoxCollider>();
        Vector3 scale = m_brickPrefabs[0].transform.localScale;
        float width = box.size.x * scale.x;
        float height = box.size.y * scale.y;

        Quaternion firstRotation = m_firstBrickTarget.rotation;
        Vector3 up = firstRotation * Vector3.up;
        // The first brick is the first of its layer, so the tower's axis lies half a layer along
        // its right side.
        Vector3 firstLayerCenter = m_firstBrickTarget.position + firstRotation * Vector3.right * (width * (m_columnCount - 1) * 0.5f);

        for (int layer = 0; layer < m_layerCount; layer++) {
            Quaternion rotation = firstRotation * Quaternion.AngleAxis(90.0f * (layer % 2), Vector3.up);
            Vector3 right = rotation * Vector3.right;
            Vector3 layerCenter = firstLayerCenter + up * (height * layer);

            for (int column = 0; column < m_columnCount; column++) {
                GameObject prefab = m_brickPrefabs[Random.Range(0, m_brickPrefabs.Count)];
                Vector3 position = layerCenter + right * (width * (column - (m_columnCount - 1) * 0.5f));
                CreateBrick(prefab, position, rotation);
            }
        }
    }

    /// <summary>
    /// Brick i is made from prefab number i at pose i, the data JengaTower.GetBricksData gives.
    /// </summary>
    public void BuildTowerFromData(string brickTypeName, int[] prefabNumbers, Vector3[] positions, Quaternion[] rotations) {
        FillBrickPrefabs(brickTypeName);
        RemoveBricks();

        for (int i = 0; i < prefabNumbers.Length; i++) {
            CreateBrick(GetBrickPrefab(prefabNumbers[i]), positions[i], rotations[i]);
        }
    }

    private GameObject GetBrickPrefab(int prefabNumber) {
        GameObject result = m_brickPrefabs[0];

        foreach (GameObject prefab in m_brickPrefabs) {
            if (JengaTower.GetBrickPrefabNumber(prefab.GetComponent<JengaBrick>()) == prefabNumber) {
                result = prefab;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// The brick keeps the prefab's name, whose last digit JengaTower.GetBrickPrefabNumber reads.
    /// </summary>
    private void CreateBrick(GameObject prefab, Vector3 position, Quaternion rotation) {
        GameObject brick = Instantiate(prefab, position, rotation, Transform);
        brick.name = prefab.name;
    }

    private void RemoveBricks() {
        for (int i = Transform.childCount - 1; i >= 0; i--) {
            Transform child = Transform.GetChild(i);
            // Detached and deactivated at once: destroyed objects go only at the end of the
            // frame, and a tower built now must neither be grouped nor collide with them.
            child.parent = null;
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
    }
}
