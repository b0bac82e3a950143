using System;
using System.IO;
using System.Runtime.Serialization;
using Dalleno.Helpers.MigraDoc;
using Dalleno.Helpers.CSharp;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

namespace Dalleno.Formatters.MigraDoc.Pdf
{
	public class MigraDocPdfFormatter: IFormatter
	{
		public StreamingContext Context { get; set; }

		public SerializationBinder Binder
		{
			get { return null; }
			set { throw new NotSupportedException(); }
		}

		public ISurrogateSelector SurrogateSelector
		{
			get { return null; }
			set { throw new NotSupportedException(); }
		}

		public object Deserialize(Stream serializationStream)
		{
			throw new NotSupportedException();
		}

		public void Serialize(Stream serializationStream, object graph)
		{
			SwitchType.On(graph)
				.Case((DocumentObject documentObject) =>
				{
					Document document = documentObject.ToDocument();

					PdfDocumentRenderer renderer = new PdfDocumentRenderer(true) { Document = document };
					renderer.RenderDocument();
					// Passing false leaves the caller's stream open after the PDF is written.
					renderer.Save(serializationStream, false);
				})
				.Default(() => { throw new SerializationException(); });
		}
	}
}
