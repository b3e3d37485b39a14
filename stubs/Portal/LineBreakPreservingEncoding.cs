// Part of the eRODS portal stand-in (see Program.cs). Mono's text message encoder writes a carriage
// return in a string as a line feed, which would turn the CR-delimited ELD output files that the
// portal returns into LF-delimited ones; this encoder writes it as a character reference instead.
using System;
using System.IO;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace Portal
{
    public class LineBreakPreservingEncodingBindingElement : MessageEncodingBindingElement
    {
        private readonly TextMessageEncodingBindingElement text = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);

        public override MessageVersion MessageVersion
        {
            get { return text.MessageVersion; }
            set { text.MessageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new Factory(text.CreateMessageEncoderFactory().Encoder);
        }

        public override BindingElement Clone()
        {
            // The clone is a fresh element with SOAP 1.1 and UTF-8, so any MessageVersion set on
            // this one is dropped, where TextMessageEncodingBindingElement's clone keeps its
            // settings.
            return new LineBreakPreservingEncodingBindingElement();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        private class Factory : MessageEncoderFactory
        {
            public Factory(MessageEncoder text)
            {
                Encoder = new Encoder(text);
            }

            public override MessageEncoder Encoder { get; }

            public override MessageVersion MessageVersion => Encoder.MessageVersion;
        }

        private class Encoder : MessageEncoder
        {
            private readonly MessageEncoder text;

            public Encoder(MessageEncoder text)
            {
                this.text = text;
            }

            public override string ContentType => text.ContentType;

            public override string MediaType => text.MediaType;

            public override MessageVersion MessageVersion => text.MessageVersion;

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                return text.ReadMessage(buffer, bufferManager, contentType);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                return text.ReadMessage(stream, maxSizeOfHeaders, contentType);
            }

            public override void WriteMessage(Message message, Stream stream)
            {
                var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    message.WriteMessage(XmlDictionaryWriter.CreateDictionaryWriter(writer));
                }
            }

            /// <summary>
            /// maxMessageSize is ignored here, while WCF's text encoder refuses a message larger
            /// than it.
            /// </summary>
            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                var stream = new MemoryStream();
                WriteMessage(message, stream);
                var buffer = bufferManager.TakeBuffer(messageOffset + (int)stream.Length);
                Array.Copy(stream.GetBuffer(), 0, buffer, messageOffset, stream.Length);
                return new ArraySegment<byte>(buffer, messageOffset, (int)stream.Length);
            }
        }
    }
}
