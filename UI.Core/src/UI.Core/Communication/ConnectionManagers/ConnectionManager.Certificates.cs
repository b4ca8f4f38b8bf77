/*
 * Exchanges certificate files with a device over the link. It asks which of the root certificate,
 * device certificate and device private key exist on the device, negotiates an upload, and then
 * streams a file in numbered packets with acknowledgements at intervals. GetCertificatesInDevice
 * and GetFileUploadInfo hold _semaphore for their whole write/read exchange, so they cannot
 * interleave with other link traffic guarded by it. UploadWithProgress does not take the semaphore
 * itself. Callers run GetFileUploadInfo first and pass the FileUploadInfo it returns, with the
 * file bytes, to UploadWithProgress. Every step returns a Result and stops at the first failure.
 */
using System;
using System.Net;
using UI.Core.Communication.Interfaces;
using SerialPortWrapper;
using UI.Core.Helpers;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Jalterex.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.EventMessenger;
using UI.Core.Communication.Events.CertificateUpload;
using System.Linq;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        public async Task<Result<List<CertificateInDeviceInfo>>> GetCertificatesInDevice( CancellationToken cancellationToken )
        {
            // The wait takes no cancellation token, so a caller blocks until the semaphore is free
            // even if cancelled. The finally block releases it on every return path.
            await _semaphore.WaitAsync().ConfigureAwait( false );

            try
            {
                // The files are queried in this fixed order, and the returned list keeps that
                // order for whichever files exist.
                var requestParameters = new[]
                {
                    FileManagementRequestParameterDownloadValue.RootCertificate,
                    FileManagementRequestParameterDownloadValue.DeviceCertificate,
                    FileManagementRequestParameterDownloadValue.DevicePrivateKey
                };

                var certificates = new List<CertificateInDeviceInfo>();

                foreach ( var requestParameter in requestParameters )
                {
                    // Cancellation is checked only between queries. It produces a failed Result
                    // rather than an exception, and any certificates already found are discarded.
                    if ( cancellationToken.IsCancellationRequested )
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>( "Operation was cancelled" );
                    }

                    var fileManagementRequestParameters = await CertificatesUtils.GenerateDownloadRequestParameters( requestParameter ).ConfigureAwait( false );
                    var downloadCommand = this._commandFactory.CreateCommand( CommandId.FileManagement, fileManagementRequestParameters.ToBytes() ).ToResult( "Invalid command" );
                    if ( downloadCommand.IsFailure )
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>( downloadCommand.Error );
                    }

                    // The chain writes the download request, reads the FileManagementAck reply,
                    // and parses a file name from it. OnSuccess skips the later steps once one
                    // fails, so fileName carries the first error.
                    var fileName = await this.Link
                        .WriteAsync( downloadCommand.Value, cancellationToken )
                        .OnSuccess( () => this.AdvancedReadInternal( downloadCommand.Value, ResponseId.FileManagementAck, cancellationToken ) )
                        .OnSuccess( response => new CertificateExistenceInDeviceParser( response ).GetValue() )
                        .ConfigureAwait( false );

                    if ( fileName.IsFailure )
                    {
                        return Result.Fail<List<CertificateInDeviceInfo>>( fileName.Error );
                    }

                    // A null or empty name means that file is absent on the device, so it is
                    // skipped. The result can be an empty list.
                    if ( !string.IsNullOrEmpty( fileName.Value ) )
                    {
                        certificates.Add( new CertificateInDeviceInfo( fileName.Value, requestParameter ) );
                    }
                }

                return Result.Ok( certificates );
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        public async Task<Result<FileUploadInfo>> GetFileUploadInfo( string filePath, CancellationToken cancellationToken )
        {
            await this._semaphore.WaitAsync().ConfigureAwait( false );

            try
            {
                // Builds the upload notification from the file at filePath, including the packet
                // count and chunk size that are later copied into FileUploadInfo.
                var notificationInfo = await CertificatesUtils.GenerateUploadNotificationParameters( filePath, cancellationToken ).ConfigureAwait( false );
                if ( notificationInfo.IsFailure )
                {
                    return Result.Fail<FileUploadInfo>( notificationInfo.Error );
                }

                var notification = notificationInfo.Value;
                var uploadNotificationCommand = this._commandFactory.CreateCommand( CommandId.FileManagement, notification.CommandParameters.ToBytes() ).ToResult( "Invalid command" );
                if ( uploadNotificationCommand.IsFailure )
                {
                    return Result.Fail<FileUploadInfo>( uploadNotificationCommand.Error );
                }

                ConnectionManager.Log.Info( "Parsing device ACK to certificate file uploading" );
                // The value parsed from the device ACK becomes the third argument of
                // FileUploadInfo, next to the locally computed packet count and chunk size.
                var uploadInfo = await this.Link
                    .WriteAsync( uploadNotificationCommand.Value, cancellationToken )
                    .OnSuccess( () => this.AdvancedReadInternal( uploadNotificationCommand.Value, ResponseId.FileManagementAck, cancellationToken ) )
                    .OnSuccess( response => new UploadParser( response ).GetValue() )
                    .ConfigureAwait( false );

                if ( uploadInfo.IsFailure )
                {
                    return Result.Fail<FileUploadInfo>( uploadInfo.Error );
                }

                ConnectionManager.Log.Info( "ACK was successfully parsed" );
                return Result.Ok( new FileUploadInfo( notification.ExpectedDataPackets, notification.PayloadChunkSize, uploadInfo.Value ) );
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        public async Task<Result> UploadWithProgress( byte[] fileBytes, FileUploadInfo uploadInfo, CancellationToken cancellationToken )
        {
            // Byte offset into fileBytes of the chunk for the current packet. It grows by
            // PayloadChunkSize after every packet, including packets that wait for an ACK.
            var offset = 0;
            var expectedAck = uploadInfo.NumberOfPacketsBeforeAck;
            // Packets are numbered from 1. Packets whose number equals expectedAck, and the final
            // packet, wait for an ACK. Example: with NumberOfPacketsBeforeAck 4 and
            // ExpectedDataPackets 10, packets 4, 8 and 10 wait for an ACK and the rest are sent
            // without one.
            for ( var packetNumber = 1; packetNumber <= uploadInfo.ExpectedDataPackets; packetNumber++ )
            {
                if ( cancellationToken.IsCancellationRequested )
                {
                    return Result.Fail( "Certificates uploading was cancelled" );
                }

                // Only the byte-swapped number is sent to the device. The plain number is used for
                // progress reporting and for the ACK comparisons.
                var packetNumberSwapped = IPAddress.HostToNetworkOrder( packetNumber );
                // Progress is published before the packet is sent, so the reported number is the
                // packet about to go out, not one already confirmed.
                Messenger.Instance.Send( new CertificateUploadingChunkEventArgs( packetNumber, ( int )uploadInfo.ExpectedDataPackets ) );

                if ( packetNumber != uploadInfo.ExpectedDataPackets && packetNumber != expectedAck )
                {
                    // The chunk length comes from DetermineBytesToTake, using the file length, the
                    // current offset and the chunk size.
                    var bytesToTake = ConnectionManager.DetermineBytesToTake( fileBytes.Length, offset, uploadInfo.PayloadChunkSize );
                    var uploadResult = await this.SendPacketToDevice( packetNumberSwapped,
                                                                      fileBytes.Skip( offset ).Take( bytesToTake ).ToArray(),
                                                                      cancellationToken ).ConfigureAwait( false );

                    if ( uploadResult.IsFailure )
                    {
                        return uploadResult;
                    }

                    offset += uploadInfo.PayloadChunkSize;
                    continue;
                }

                var ackResult = await this.HandleUploadingAck( fileBytes, uploadInfo, packetNumberSwapped, offset, cancellationToken ).ConfigureAwait( false );
                if ( ackResult.IsFailure )
                {
                    return ackResult;
                }

                // The final packet can need an ACK without sitting on an ACK boundary. In that
                // case the next ACK point is not moved.
                if ( packetNumber == expectedAck )
                {
                    expectedAck += uploadInfo.NumberOfPacketsBeforeAck;
                }

                offset += uploadInfo.PayloadChunkSize;
            }

            return Result.Ok();
        }

        /// <summary>
        /// Sends one chunk the same way as a plain packet but waits for the device's ACK/NACK and
        /// turns its return code into a Result. packetNumber arrives already in network byte order.
        /// </summary>
        private async Task<Result> HandleUploadingAck( byte[] fileBytes, FileUploadInfo uploadInfo, int packetNumber, int offset, CancellationToken cancellationToken )
        {
            ConnectionManager.Log.Info( "Handling uploading ACK from device" );
            var bytesToTake = ConnectionManager.DetermineBytesToTake( fileBytes.Length, offset, uploadInfo.PayloadChunkSize );
            var dataToSend = new byte[bytesToTake];
            // Copies the chunk at offset into its own array, the same slice UploadWithProgress
            // takes for plain packets.
            System.Array.Copy( fileBytes, offset, dataToSend, 0, bytesToTake );

            var ackNackResult = await this.SendPacketToDevice( packetNumber, dataToSend, cancellationToken, expectingAck : true ).ConfigureAwait( false );

            if ( ackNackResult.IsFailure )
            {
                return Result.Fail( ackNackResult.Error );
            }

            var ackNack = ackNackResult.Value;
            // Return codes 0 and 1 both let the upload continue. Code 2 asks for one packet to be
            // resent, code 3 ends the upload as failed, and any other code is reported as
            // unexpected.
            switch ( ackNack.ReturnCode )
            {
                case 0:
                { return Result.Ok(); }
                case 1:
                { return Result.Ok(); }
                case 2:
                {
                    // The packet to resend is the one named by the device in the ACK/NACK, not
                    // necessarily the packet just sent. Only failure or success of the resend is
                    // passed back to the caller.
                    var resendResult = await this.ResendRequestedPacket( fileBytes, uploadInfo.PayloadChunkSize, ackNack.PacketNumberToResend, cancellationToken ).ConfigureAwait( false );
                    return resendResult.IsSuccess ? Result.Ok() : Result.Fail( resendResult.Error );
                }
                case 3:
                { return Result.Fail( "Device returned DATA_ERROR as file data ACK/NACK. Uploading is finished, however, unsuccessfully" ); }
                default:
                { return Result.Fail( $"Device returned unexpected code as file data ACK/NACK. Code number: {ackNack.ReturnCode}" ); };
            }
        }
    }
}
