using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Zenlanix.Standard
{
	/// <summary>
	/// 서비스 객체 호출요청에 대한 응답
	/// </summary>
	public class NetResponse : NetObject
	{
        private const byte VER = 0;

		/// <summary>
		/// 에러 코드. 0으로 조회되면 정상 호출된 것이다.
		/// </summary>
		public int ErrorCode { get; set; }
		/// <summary>
		/// 에러 메시지. 에러발생 시 원인을 짧은 문자열로 간략하게 설명한다.
		/// </summary>
		public string ErrorMessage { get; set; }
		/// <summary>
		/// 에러 상세. 디버깅을 위해 StackTrace 등을 넣어준다.
		/// </summary>
		public string ErrorDetail { get; set; }

		private Dictionary<string, string> _AdditionalProperty
			= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// 추가 헤더 속성
		/// </summary>
		public Dictionary<string, string> AdditionalProperty
		{
			get
			{
				return this._AdditionalProperty;
			}
		}

		/// <summary>
		/// 결과값. 
		/// </summary>
		public object Result { get; set; }

		/// <summary>
		/// Layout is version byte, ErrorCode, ErrorMessage, ErrorDetail, property count and pairs,
		/// then one code-prefixed Result. Deserialize reads them in the same order.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			using (var bw = new BinaryWriter(stream, Encoding.UTF8))
			{
                bw.Write(VER);
				bw.Write(ErrorCode);
				// Null messages are written empty and read back as empty strings, not null.
				bw.Write(ErrorMessage == null ? string.Empty : ErrorMessage);
				bw.Write(ErrorDetail == null ? string.Empty : ErrorDetail);
				bw.Write(AdditionalProperty.Count);
				if (AdditionalProperty.Count > 0)
				{
					foreach (var item in AdditionalProperty)
					{
						bw.Write(item.Key);
						bw.Write(item.Value == null ? NULL_STRING : item.Value);
					}
				}
				SerializeObject(bw, Result);
			}
		}

		public override void Deserialize(Stream stream)
		{
			using (var br = new BinaryReader(stream, Encoding.UTF8))
			{
                var ver = br.ReadByte();
				ErrorCode = br.ReadInt32();
				ErrorMessage = br.ReadString();
				ErrorDetail = br.ReadString();
				int addpropCount = br.ReadInt32();
				for (int i=0; i<addpropCount; i++)
				{
					string name = br.ReadString();
					string value = br.ReadString();
					if (string.Equals(value, NULL_STRING)) { value = null; }
					// Add throws on a repeated key, compared case-insensitively, so deserialize
					// into a fresh instance.
					AdditionalProperty.Add(name, value);
				}
				Result = DeserializeObject(br);
			}
		}
	}
}
