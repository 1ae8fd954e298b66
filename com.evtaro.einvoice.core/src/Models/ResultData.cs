using System;

namespace com.evtaro.einvoice.core.Models
{
	/// <summary>
	/// Result created
	/// </summary>
	public class ResultData
	{
		/// <summary>
		/// Trả về một chuỗi thông tin sau khi tạo hóa đơn với thông tin các hóa đơn đã tạo thành công.
		/// </summary>
		public string Result { get; set; }
	}

	/// <summary>
	/// ResultGet data
	/// </summary>
	public class ResultGetData
	{
		/// <summary>
		/// Thông tin hóa đơn gủi lên thành công dưới dạng đối tượng Notify
		/// </summary>
		public Notify Result { get; set; }

	}

	/// <summary>
	/// Contract data
	/// </summary>
	public class EContract
	{
		/// <summary>
		/// Id contract
		/// </summary>
		public decimal Id { get; set; }

		/// <summary>
		/// Id contract
		/// </summary>
		public string Guid { get; set; }

		/// <summary>
		/// Nội dung hợp đồng
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// Nguyên nhân từ chối
		/// </summary>
		public string Manifest { get; set; }

		/// <summary>
		/// Result text for this contract.
		/// </summary>
		public string Result { get; set; }


		/// <summary>
		/// PDF bytes of the contract; X, Y and PageIndex give where the signature image is placed
		/// on it.
		/// </summary>
		public byte[] PdfData { get; set; }

		/// <summary>
		/// Image Signature
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Image Signature
		/// </summary>
		public int Y { get; set; }

		/// <summary>
		/// Image Signature
		/// </summary>
		public int PageIndex { get; set; }


		/// <summary>
		/// Tenant Id
		/// </summary>
		public Nullable<int> TenantId { get; set; }

		/// <summary>
		/// Leaves every property at its default: Id is 0, TenantId is null and strings and PdfData
		/// are null.
		/// </summary>
		public EContract()
		{
		}
	}
}
