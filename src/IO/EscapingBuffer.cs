namespace MelbeMex.Sys.IO
{
	/// <summary>
	/// Byte-stuffed frame. It starts with FrameByte, and a payload frame or escape byte is stored
	/// as EscapeByte followed by the byte XOR EscapeXor.
	/// </summary>
	public class EscapingBuffer : ExpandingByteBuffer
	{
		private byte FrameByte;
		private byte EscapeByte;
		private byte EscapeXor;

		public EscapingBuffer(int initialSize) : this( initialSize, 0x7E, 0x1B, 0x20)
		{
		}

		public EscapingBuffer( int initialSize, byte frameByte, byte escapeByte, byte escapeXor) : base(initialSize)
		{
			this.FrameByte = frameByte;
			this.EscapeByte = escapeByte;
			this.EscapeXor = escapeXor;
			// base.Add is used so the opening frame byte is not escaped. Reset repeats this.
			base.Add( FrameByte);
		}

		/// <summary>
		/// Reset the buffer to empty (don't forget to add first byte as a frame byte).
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			base.Add( FrameByte);
		}

		/// <summary>
		/// Add a byte to the buffer (works out whether or not character needs escaping).
		/// </summary>
		/// <param name="b">The byte.</param>
		public override void Add( byte b)
		{
			if( (b==FrameByte) || (b==EscapeByte))
			{
				base.Add( EscapeByte);
				// With the defaults, 0x7E becomes 0x1B 0x5E and 0x1B becomes 0x1B 0x3B.
				base.Add( (byte)(b ^ EscapeXor));
			}
			else
			{
				base.Add( b);
			}
		}

		/// <summary>
		/// Add a load of bytes to the buffer.
		/// </summary>
		/// <param name="bytes">The array of bytes.</param>
		public override void Add(byte[] bytes)
		{
			// Each byte goes through the escaping Add. A null array throws.
			for(int i=0; i<bytes.Length; i++)
			{
				this.Add( bytes[i]);
			}
		}

		public override byte[] TrimmedBuffer 
		{ 
			get 
			{ 
				// The closing frame byte goes on the copy, so reading again gives the same bytes.
				byte[] framed = base.TrimmedBuffer;
				System.Array.Resize( ref framed, framed.Length + 1);
				framed[framed.Length - 1] = FrameByte;
				return framed;
			} 
		}
	}
}
