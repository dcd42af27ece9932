using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Zenlanix.Standard
{
	/// <summary>
	/// 서비스 객체 호출요청 정보
    /// NetRequest 의 구성요소는 추가/제거/재정렬이 가능하다. 이 때 NetRequest의 버전을 증가시켜야 한다.
    /// 버전을 증가시키면, NetRequest.Serialize()의 첫 바이트에 해당 값이 바뀌어 기록되므로
    /// 클라이언트와 서버의 버전을 서로 이를 확인하고 참조할 수 있다.
	/// </summary>
	public class NetRequest : NetObject
	{
        private const byte VER = 0;
		private const string DEFAULT_LANGUAGE = "en-us";
        
		/// <summary>
		/// 서비스 클래스의 이름. IBizBase를 구현한 클래스명. {Name}.dll 내부에 위치해야 한다.
		/// </summary>
		public string ServiceClassName { get; set; }
		/// <summary>
		/// 서비스 클래스의 멤버 메서드명
		/// </summary>
		public string MethodName { get; set; }
		/// <summary>
		/// 서버 사이드 세션 ID
		/// </summary>
		public string SessionId { get; set; }

		public string AppName { get; set; }

		/// <summary>
		/// 요청자가 작업하고자 하는 회사. TCS10021
		/// </summary>
		public string WorkingCompany { get; set; }

        public string ClientHostAddress { get; set; }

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
		/// 호출하고자 하는 Service의 멤버 메서드에 전달될 매개값 배열. 파라메터와 순서가 일치해야 한다.
		/// 파라메터 전달 시 Array는 extends 하지 않는다. 기본형 Array를 생성해서 파라메터를 전달해야 한다. 매개변수의 타입이 Int32[] 이면, Parameters 첫번째 배열에 new int[]{...}를 전달해야 한다. 문자열을 Int32[]로 변경하지 않는다.
		/// 그외 텍스트 기반 DTO 개체 및 Array 타입은 자동으로 변환해 준다.
		/// </summary>
		public object[] Parameters { get; set; }

		private string _LanguageId = DEFAULT_LANGUAGE;
		/// <summary>
		/// 사용하고자 하는 언어. 
		/// </summary>
		public string LanguageId
		{
			get { return _LanguageId; }
			set { _LanguageId = value; }
		}

		public string ClientAgent
		{
			get
			{
				string res = string.Empty;
				// TryGetValue leaves res null when the key is missing, and deserialized values may
				// also be null. Both cases return empty.
				AdditionalProperty.TryGetValue("ClientAgent", out res);
				if (res != null)
				{
					return res;
				}
				return string.Empty;
			}
			set
			{
				AdditionalProperty["ClientAgent"] = value == null ? string.Empty : value;
			}
		}

		/// <summary>
		/// Field order here is the wire layout and must match Deserialize. ServiceClassName and
		/// MethodName have no null guard, so both must be set, because BinaryWriter throws on a
		/// null string.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			using (var bw = new BinaryWriter(stream, Encoding.UTF8))
			{
                bw.Write(VER);
				bw.Write(ServiceClassName);
				bw.Write(MethodName);
				// Null text fields are written empty and come back as empty strings. A null
				// LanguageId goes out as DEFAULT_LANGUAGE.
				bw.Write(SessionId == null ? string.Empty : SessionId);
				bw.Write(LanguageId == null ? DEFAULT_LANGUAGE : LanguageId);
				bw.Write(AppName == null ? string.Empty : AppName);
				bw.Write(WorkingCompany == null ? string.Empty : WorkingCompany);
				bw.Write(ClientHostAddress == null ? string.Empty : ClientHostAddress);
				bw.Write(AdditionalProperty.Count);
				if (AdditionalProperty.Count > 0)
				{
					foreach (var item in AdditionalProperty)
					{
						bw.Write(item.Key);
						bw.Write(item.Value == null ? NULL_STRING : item.Value);
					}
				}
				if (Parameters == null)
				{
					// -1 marks null Parameters and 0 an empty array. Deserialize turns 0 into an
					// empty array and leaves Parameters untouched for a negative count.
					bw.Write(-1);
				}
				else
				{
					bw.Write(Parameters.Length);
				}
				if (Parameters != null && Parameters.Length > 0)
				{
					foreach (var item in Parameters)
					{
						SerializeObject(bw, item);
					}
				}
			}
		}

		public override void Deserialize(Stream stream)
		{
			using (var br = new BinaryReader(stream, Encoding.UTF8))
			{
                // Consumes the version byte so the fields after it line up.
                var ver = br.ReadByte();
				ServiceClassName = br.ReadString();
				MethodName = br.ReadString();
				SessionId = br.ReadString();
				LanguageId = br.ReadString();
				AppName = br.ReadString();
				WorkingCompany = br.ReadString();
				ClientHostAddress = br.ReadString();
				int addpropCount = br.ReadInt32();
				for (int i = 0; i < addpropCount; i++)
				{
					string name = br.ReadString();
					string value = br.ReadString();
					if (string.Equals(value, NULL_STRING)) { value = null; }
					// Add throws on a key already present, compared case-insensitively, so
					// deserialize into a fresh instance.
					AdditionalProperty.Add(name, value);
				}
				int cnt = br.ReadInt32(); // Count
				if (cnt == 0)
				{
					Parameters = new object[0];
					return;
				}
				else if (cnt > 0)
				{
					List<object> data = new List<object>(cnt);
					for (int i = 0; i < cnt; i++)
					{
						data.Add(DeserializeObject(br));
					}
					Parameters = data.ToArray();
				}
			}
		}
	}
}
