/*
 * Spreads per-frame updates of many objects over several frames. Each registered object's position
 * in _fullData is held in exactly one of two index lists: not yet updated or already updated. Each
 * call updates a slice of the pending objects, passing each one the time since its last update,
 * and refills the pending list once all are done. _fullData and _timeSinceLastUpdate must stay the
 * same length, so objects should be added and removed only through Add and Remove.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo.Utilities
{
	public class UpdateLoadBalancer<OBJECT_TYPE>
		where OBJECT_TYPE : LoadBalanceable
	{
		public readonly List<OBJECT_TYPE> _fullData = new List<OBJECT_TYPE>();
		private readonly List<float> _timeSinceLastUpdate = new List<float>();

		private readonly List<int> _alreadyUpdated = new List<int>();
		private readonly List<int> _notYetUpdated = new List<int>();

		public void BalancedUpdate(float deltaTime)
		{
			if (deltaTime > 0)
			{
				float dataRefreshRate = 1f / deltaTime;
				int updateCount = 0;
				if (_fullData.Count > 0)
				{
					// Updates per call are ceil(count × deltaTime). For example, 100 objects at a
					// deltaTime of 0.02 give 2 per call, so a full cycle takes 50 calls. A
					// non-positive deltaTime skips the call entirely.
					updateCount = Mathf.CeilToInt((float)_fullData.Count / dataRefreshRate);
				}

				if (_notYetUpdated.Count <= 0)
				{
					_notYetUpdated.AddRange(_alreadyUpdated);
					_alreadyUpdated.Clear();
				}

				for (int index = 0; index < _timeSinceLastUpdate.Count; index++)
				{
					_timeSinceLastUpdate[index] += Time.deltaTime;
				}

				// Walking backwards lets RemoveAt drop processed entries without shifting the
				// entries not yet visited.
				for (int index = Mathf.Min(updateCount, _notYetUpdated.Count) - 1; index >= 0; index--)
				{
					int currentDataIndex = _notYetUpdated[index];
					_fullData[currentDataIndex].BalancedUpdate(_timeSinceLastUpdate[currentDataIndex]);
					_timeSinceLastUpdate[currentDataIndex] = 0;
					_alreadyUpdated.Add(currentDataIndex);
					_notYetUpdated.RemoveAt(index);
				}
			}
		}

		public void Add(OBJECT_TYPE balanceable)
		{
			_fullData.Add(balanceable);
			_timeSinceLastUpdate.Add(0);
			_notYetUpdated.Add(_fullData.Count - 1);
		}

		public void Remove(OBJECT_TYPE balanceable)
		{
			// The object must be registered; otherwise IndexOf returns -1 and RemoveAt throws.
			// Indexes above the removed one are shifted down by one in both lists, so they still
			// point at the same objects.
			int indexOnData = _fullData.IndexOf(balanceable);
			_timeSinceLastUpdate.RemoveAt(indexOnData);

			// One data has been removed from the full data list, so the data indexes of our two update lists need to be updated
			for (int indexAlreadyUpdated = _alreadyUpdated.Count - 1; indexAlreadyUpdated >= 0; indexAlreadyUpdated--)
			{
				int dataIndex = _alreadyUpdated[indexAlreadyUpdated];
				if (dataIndex > indexOnData)
				{
					_alreadyUpdated[indexAlreadyUpdated]--;
				}
				else if (dataIndex == indexOnData)
				{
					_alreadyUpdated.RemoveAt(indexAlreadyUpdated);
				}
			}
			for (int indexNotYetUpdated = _notYetUpdated.Count - 1; indexNotYetUpdated >= 0; indexNotYetUpdated--)
			{
				int dataIndex = _notYetUpdated[indexNotYetUpdated];
				if (dataIndex > indexOnData)
				{
					_notYetUpdated[indexNotYetUpdated]--;
				}
				else if (dataIndex == indexOnData)
				{
					_notYetUpdated.RemoveAt(indexNotYetUpdated);
				}
			}

			_fullData.RemoveAt(indexOnData);
		}
	}
}
