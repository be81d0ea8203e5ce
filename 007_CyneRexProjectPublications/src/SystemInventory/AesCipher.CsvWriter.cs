using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SystemInventory
{
internal sealed partial class AesCipher {
 internal partial class CsvWriter : IDisposable {

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public CsvWriter(TextWriter writer) {
		this.separator = ';';
		this.keyValueSeparator = '=';
		this.lineTerminator = GetString(3284);
		this.buffer = new StringBuilder();
		this.writer = writer;
		StreamWriter streamWriter = writer as StreamWriter;
		if (streamWriter != null) {
			this.baseStream = streamWriter.BaseStream;
		}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Close2() {
		this.writer.Close();
		this.state = WriterState.Closed;
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Flush2() {
		this.writer.Flush();
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public override string ToString() {
		return this.writer.ToString();}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteSection(string key) {
		this.ThrowIfClosed();
		this.state = WriterState.Section;
		this.WriteLine(string.Concat(GetString(3292), key, GetString(3298)));
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteKeyValue(string key, string value) {
		this.ThrowIfClosed();
		this.state = WriterState.Section;
		this.WriteLine(string.Concat(GetString(3292), key, GetString(3298), this.FormatField(value)));
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteEntry(string k, string v) {
		this.EnsureOpen();
		this.WriteLine(string.Concat(new object[] { k, GetString(320), this.keyValueSeparator, GetString(320), this.EscapeValue(v) }));
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteRecord(string k, string v, string vType) {
		this.EnsureOpen();
		this.WriteLine(string.Concat(new object[] { k, GetString(320), this.keyValueSeparator, GetString(320), this.EscapeValue(v), this.FormatField(vType) }));
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteBlankLine() {
		this.ThrowIfClosed();
		if (this.state == WriterState.Initial) {
			this.state = WriterState.Preamble;
		}
		this.WriteLine("");
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void WriteField(string desc) {
		this.ThrowIfClosed();
		if (this.state == WriterState.Initial) {
			this.state = WriterState.Preamble;
		}
		if (desc != null) {
			this.WriteLine(string.Concat(this.separator, GetString(320), desc));
		}
		else {
			this.WriteLine("");
		}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Dispose() {
		this.Dispose(true);
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]protected virtual void Dispose(bool disposing) {
		if (this.disposed) {
			return;
		}
		this.writer.Close();
		if (this.baseStream != null) {
			this.baseStream.Close();
		}
		this.disposed = true;
		if (disposing) {
			GC.SuppressFinalize(this);
		}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]string EscapeValue(string value) {
		if (this.quoteValues) {
			return this.StripLineBreaks(string.Concat('"', value, '"'));
		}
		return this.StripLineBreaks(value);
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]void EnsureOpen() {
		this.ThrowIfClosed();
		switch (this.state) {
		case WriterState.Initial:
		case WriterState.Preamble:
			throw new InvalidOperationException(GetString(3304));
		case WriterState.Closed:
			throw new InvalidOperationException(GetString(3366));
		}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]void ThrowIfClosed() {
		if (this.state == WriterState.Closed) {
			throw new InvalidOperationException(GetString(3366));}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]string FormatField(string text) {
		if (text == null) {
			return "";
		}
		object[] parts = new object[4];
		parts[0] = GetString(320);
		parts[1] = this.separator;
		parts[2] = GetString(320);
		parts[3] = text;
		return string.Concat(parts);
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]void WriteRaw(string text) {
		this.writer.Write(string.Concat(this.buffer.ToString(), text));}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]void WriteLine(string text) {
		this.WriteRaw(string.Concat(text, this.lineTerminator));}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]string StripLineBreaks(string text) {
		return text.Replace(GetString(3410), "");}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]internal static string GetString(int A) {
		return StringTable.StringLookup.GetString(A);}
 }

 internal sealed partial class InsertionOrderedDictionary : IDictionary, ICollection, IEnumerable {
  Hashtable hashIndex;
  ArrayList order;

  public int Count {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
			return GetOrderCount(this.order);}
	}

  public bool IsFixedSize {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
			return false;}
	}

  public bool IsReadOnly {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
			return false;}
	}

  public bool IsSynchronized {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
			return false;}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public object GetEntryValue(int index) {
			return ((DictionaryEntry)GetOrderedEntry(this.order, index)).Value;
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void SetEntryValue(int index, object value) {
		if (index < 0 || index >= this.Count) {
			throw new ArgumentOutOfRangeException((string)GetMessage(3416));
		}
		object key = ((DictionaryEntry)GetOrderedEntry(this.order, index)).Key;
		this.order[index] = new DictionaryEntry(key, value);
		this.hashIndex[key] = value;
	}

  public object this[object key] {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
        return hashIndex[key]; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
		if (!this.hashIndex.Contains(key)) {
			Add(key, value);
			return;
		}
		SetHashtableItem(this.hashIndex, key, value);
		this.order[IndexOfKey(key)] = new DictionaryEntry(key, value);
	}
	}

  public ICollection Keys {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
		ArrayList keys = new ArrayList();
		for (int k = 0; k < GetOrderCount(this.order); k++) {
			AddToOrder(keys, ((DictionaryEntry)GetOrderedEntry(this.order, k)).Key);
		}
		return keys;
	}
		}

  public ICollection Values {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
		ArrayList values = new ArrayList();
		for (int k = 0; k < GetOrderCount(this.order); k++) {
			AddToOrder(values, ((DictionaryEntry)GetOrderedEntry(this.order, k)).Value);
		}
		return values;
	}
	}

  public object SyncRoot {
 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
			return this;}
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Add(object key, object value) {
		AddToHashtable(this.hashIndex, key, value);
		AddToOrder(this.order, new DictionaryEntry(key, value));
	}

 [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Clear() {
		this.hashIndex.Clear();
		ClearOrder(this.order);
	}
	}
	}
}
