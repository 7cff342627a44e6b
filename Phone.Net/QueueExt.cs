using System;
using System.Collections.Generic;

namespace Phone.Net
{
	/// <summary>
	/// Thread-safe FIFO built on a doubly linked list; every public member locks on the instance,
	/// so outside code that locks this queue shares the same monitor.
	/// </summary>
	public sealed class QueueExt<Item> : IDisposable
	{
		public sealed class Cell
		{
			public Item Item;
			public Cell prev;
			public Cell next;
		};

		private bool disposed = false;

		public int Count
		{
			get { return count; }
		}
		private int count = 0;

		/// <summary>
		/// first and last are both null exactly when count is 0; Remove and Deposit keep the three
		/// in step.
		/// </summary>
		private Cell first = null, last = null;

		/// <summary>Добавление элемента в очередь</summary>
		/// <remarks><para>ожидающие читатели при этом оповещаются;</para>
		/// <para>параллельный вызов методов монопольный (последовательный)</para>
		/// </remarks>
		/// <returns>Если метод вернёт <c>false</c>, то значит экземпляр очереди уже освобожден (Disposed())</returns>
		public bool Deposit(Item item)
		{
			bool res = false;
			// Deposit after Dispose stores nothing and returns false, so producers can detect a
			// closed queue.
			lock (this)
			{
				if (!disposed)
				{
					Cell cell = new Cell(); cell.Item = item;

					if (first == null) first = cell;
					else { cell.prev = last; last.next = cell; }
					last = cell; res = true;
					count++;

					// PulseAll rather than Pulse, because timed and untimed readers wait on the
					// same monitor and any of them may be the one to take the item.
					System.Threading.Monitor.PulseAll(this);
				}
			}
			return res;
		}

		/// <summary>Чтение очереди</summary>
		/// <remarks>Метод блокируется при пустой очереди, закрывается возвратом <c>false</c></remarks>
		/// <returns><c>false</c>: очередь пуста и <c>Dispose</c> вызван</returns>
		public bool Fetch(out Item item)
		{
			bool res;
			lock (this)
			{
				// The loop re-checks after each wake-up, since another reader may have taken the
				// item first; it exits on Dispose with the queue emptied, so the method returns
				// false.
				while (!disposed && (count == 0)) // если очередь пуста, то
					System.Threading.Monitor.Wait(this); // подождать

				// Tested on first rather than count, so after Dispose this reports an empty queue.
				res = (first != null);
				if (res)
				{
					item = first.Item;
					Remove(first);
				}
				else
					item = default(Item);
			}
			return res;
		}

		/// <summary>Чтение очереди</summary>
		/// <param name="item">Читаемый элемент</param>
		/// <param name="dt">Максимальное время ожидания [мсек]</param>
		/// <remarks><para>Возвращает <c>false</c> для пустой очереди;</para>
		/// <para>Метод блокируется при пустой очереди максимум на указанное время, закрывается возвратом <c>false</c></para>
		/// </remarks>
		/// <returns><c>false</c>: очередь пуста</returns>
		public bool Fetch(out Item item, double dt)
		{
			bool res;
			double t = dt; long frq, ct, start;
			lock (this)
			{
				// The deadline is measured with the performance counter in milliseconds; for
				// example frq 10,000,000 and 25,000,000 ticks elapsed gives 2500 ms, so dt 3000
				// leaves 500 ms to wait.
				Clock.QueryPerformanceFrequency(out frq);
				Clock.QueryPerformanceCounter(out start);
				// dt of zero or below means no wait at all; the queue is only checked once.
				while (!disposed && (count == 0 && dt > 0d)) // если очередь пуста, то
				{
					// The cast truncates fractions, so 0.6 ms becomes a zero wait that returns at
					// once and the loop spins until dt drops to zero or below.
					System.Threading.Monitor.Wait(this, (int)dt); // подождать
					Clock.QueryPerformanceCounter(out ct);
					dt = t - (1000d * (ct - start) / frq);
				}

				res = (first != null);
				if (res)
				{
					item = first.Item;
					Remove(first);
				}
				else
					item = default(Item);
			}
			return res;
		}

		/// <summary>Чтение очереди</summary>
		/// <param name="item">Читаемый элемент</param>
		/// <param name="dt">Продолжительность ожидания выбираемого элемента</param>
		/// <remarks><para>Возвращает <c>false</c> для пустой очереди;</para>
		/// <para>Метод блокируется при пустой очереди максимум на указанное время, закрывается возвратом <c>false</c></para>
		/// </remarks>
		/// <returns><c>false</c>: время ожидания выбираемого элемента истекло</returns>
		public bool Fetch(out Item item, TimeSpan dt)
		{
			bool res;
			DateTime t;
			lock (this)
			{
				// The absolute deadline is fixed before waiting so that spurious or stolen
				// wake-ups shorten the remaining wait instead of restarting it.
				t = DateTime.UtcNow.Add(dt);
				while (!disposed && (count == 0 && dt > TimeSpan.Zero)) // если очередь пуста, то
				{
					System.Threading.Monitor.Wait(this, dt); // подождать
					dt = t - DateTime.UtcNow;
				}

				res = (first != null);
				if (res)
				{
					item = first.Item;
					Remove(first);
				}
				else
					item = default(Item);
			}
			return res;
		}

		/// <summary>Удаление из очереди элементов, равных заданному</summary>
		public bool RemoveItems(Item item)
		{
			bool res = false;
			Cell cell;
			lock (this)
			{
				if (count > 0)
				{
					// Each pass rescans from the head, so removing n matches costs up to n full
					// scans; Equals is called on the stored item, so a null item of a reference
					// type throws.
					while (TryGetCell(item, out cell))
					{
						Remove(cell);
						res = true;
					}
				}
			} //lock
			return res;
		}

		/// <summary>Удаление звена из очереди</summary>
		private void Remove(Cell cell)
		{
			// Removal works for head, tail, middle and a single-cell list; the removed cell keeps
			// its own links, which are never read again.
			Cell prev = cell.prev, next = cell.next;
			if (cell == first) first = next;
			if (cell == last) last = prev;
			if (prev != null) prev.next = next;
			if (next != null) next.prev = prev;
			count--;
		}

		/// <summary>Поиск элемента в очереди</summary>
		private bool TryGetCell(Item item, out Cell result)
		{
			Cell cell = first;
			while (cell != null && !Equals(cell.Item, item))
				cell = cell.next;
			result = cell;
			return (cell != null);
		}

		/// <summary>Удаление всех записей в очереди</summary>
		public void Clear()
		{
			lock (this)
			{
				// Waiting readers are not pulsed here; with count 0 they simply keep waiting.
				first = null; last = null; count = 0;
			}
		}

		/// <summary>Закрытие очереди</summary>
		/// <remarks>метод может вызываться неоднократно;
		/// закрытие очереди может преждевременно прервать методы <see cref="Fetch(out Item)"/>, возвращая отрицательный результат
		/// </remarks>
		public void Dispose()
		{
			lock (this)
			{
				if (!disposed)
				{
					disposed = true;
					first = null; last = null; count = 0;
				}
				// Pulses even on a repeated call, so every blocked reader wakes, sees disposed and
				// returns.
				System.Threading.Monitor.PulseAll(this);
			}
		}


		/// <summary>Получение текущей очереди в виде списка</summary>
		public List<Item> ToList()
		{
			List<Item> list = null;
			Cell cell;
			lock (this)
			{
				if (count > 0)
				{
					// Returns a snapshot copy; never null, an empty list when the queue is empty.
					list = new List<Item>(count);
					cell = first;
					while (cell != null)
					{
						list.Add(cell.Item);
						cell = cell.next;
					}
				}
				else
					list = new List<Item>(0);
			}
			return list;
		}

		~QueueExt()
		{
			// The finalizer runs only when no references remain, so no reader can be blocked on
			// this queue by then.
			Dispose();
		}
	}

}
