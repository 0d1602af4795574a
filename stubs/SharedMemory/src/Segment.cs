// Stand-in for the shared-memory library (Remoting.SharedMemory): a named segment is a file in
// the temp folder that both processes open by name; SetData serialises with BinaryFormatter and
// refuses data past the segment's size, GetData reads it back.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Remoting.SharedMemory
{
	public enum SharedMemoryCreationFlag { Create, CreateNew, Attach }

	public class Segment
	{
		private string file;
		private int size;

		/// <summary>
		/// CreateNew starts the segment empty; Create and Attach open it as it is. A size of 0
		/// takes no limit (the opener only reads).
		/// </summary>
		public Segment(string name, SharedMemoryCreationFlag flag, int size)
		{
			this.file = Path.Combine(Path.GetTempPath(), "sharedmemory_" + name + ".seg");
			this.size = size;
			if (flag == SharedMemoryCreationFlag.CreateNew || !File.Exists(file))
			{
				File.WriteAllBytes(file, new byte[0]);
			}
		}

		public void SetData(object data)
		{
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, data);
			if (size > 0 && ms.Length > size)
			{
				throw new InvalidOperationException("Data of " + ms.Length + " bytes does not fit into the segment of " + size + " bytes");
			}
			File.WriteAllBytes(file, ms.ToArray());
		}

		/// <summary>Returns null while nothing was set.</summary>
		public object GetData()
		{
			byte[] b = File.ReadAllBytes(file);
			if (b.Length == 0) return null;
			return new BinaryFormatter().Deserialize(new MemoryStream(b));
		}
	}
}
