// Stand-in for the Mosframe dynamic scroll list: clones a row template for the visible rows and fills them.
using System.Collections.Generic;
using UnityEngine;

namespace Mosframe
{
	public interface IDynamicScrollViewItem
	{
		void onUpdateItem(int index);
	}

	public class DynamicVScrollView : MonoBehaviour
	{
		public int totalItemCount;
		public RectTransform itemPrototype;		// inactive row template; clones go beside it
		public int visibleRows = 6;

		List<GameObject> rows = new List<GameObject>();
		int firstRow;
		int shownCount = -1;

		void Start() { Refresh(); }

		void Update()
		{
			if (shownCount != totalItemCount) Refresh();
		}

		public void InitPostion()
		{
			firstRow = 0;
			Refresh();
		}

		public void SrollToCell(int row, float speed)
		{
			firstRow = Mathf.Clamp(row, 0, Mathf.Max(0, totalItemCount - visibleRows));
			Refresh();
		}

		void Refresh()
		{
			shownCount = totalItemCount;
			while (rows.Count < visibleRows)
			{
				GameObject go = Instantiate(itemPrototype.gameObject, itemPrototype.parent != null ? itemPrototype.parent : transform);
				go.transform.localPosition = itemPrototype.localPosition - new Vector3(0, rows.Count * itemPrototype.sizeDelta.y, 0);
				rows.Add(go);
			}
			for (int i = 0; i < rows.Count; i++)
			{
				int index = firstRow + i;
				rows[i].SetActive(index < totalItemCount);
				if (index < totalItemCount)
					foreach (IDynamicScrollViewItem item in rows[i].GetComponentsInChildren<IDynamicScrollViewItem>())
						item.onUpdateItem(index);
			}
		}
	}
}
