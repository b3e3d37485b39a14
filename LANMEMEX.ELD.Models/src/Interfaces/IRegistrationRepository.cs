/*
 * Keeps registration data for users, vendors (as Provider), ELD devices, certificates and resource
 * files. A status change on a user, vendor or device takes the approver's Guid and a comment, and
 * the approval-history queries read these back by ApprovalType. Password resets and invites each
 * go through create, read and mark-used steps, keyed by the Guid that RequestPasswordReset or
 * InviteUser returns.
 */
using LANMEMEX.ELD.Models.Registration;
using System;
using System.Collections.Generic;


namespace LANMEMEX.ELD.Models.Interfaces
{
	public interface IRegistrationRepository
	{
		/// <summary>
		/// statusIds and roles are arrays, so one call filters on several values, and vendorId is
		/// nullable.
		/// </summary>
		IEnumerable<User> GetUsers(RegistrationStatus[] statusIds, string[] roles, Guid? vendorId);

		User GetUser(Guid id);

		User GetUser(string userName);

		User GetCurrentUser();

		void UpsertUser(User user);

		void UpdatePasswordQAs(Guid userId, string[] questions, string[] answers);

		bool CheckPastPasswords(Guid userId, string newPassword);

		bool[] CheckPasswordQuestionAnswers(Guid userId, string[] answers);

		void SavePasswordHistory(Guid userId);

		Guid RequestPasswordReset(Guid userId, DateTime expiration);

		UserPasswordResetRequest GetPasswordResetRequest(Guid requestId);

		void SetPasswordResetRequestUsed(Guid requestId);

		Guid InviteUser(Guid vendorId, string email, DateTime expiration);

		Invite GetUserInvite(Guid inviteId);

		void SetUserInviteUsed(Guid inviteId);

		void SetUserStatus(Guid userid, Guid approverId, RegistrationStatus statusId, string comment);

		IEnumerable<Provider> GetVendors(RegistrationStatus[] statusIds);

		Provider GetVendor(Guid id);

		void UpsertVendor(Provider vendor, Guid userId);

		void SetVendorStatus(Guid vendorId, Guid approverId, RegistrationStatus statusId, string comment);

		/// <summary>
		/// ReserveRegistrationId returns the id string that UseRegistrationId or FreeRegistrationId
		/// take later, and SetELDRegistrationId stores such a string on a device.
		/// </summary>
		string ReserveRegistrationId();

		void UseRegistrationId(string val);

		void FreeRegistrationId(string val);

		IEnumerable<Device> GetELDs(RegistrationStatus[] statusIds, Guid? vendorId);

		Device GetELD(Guid eldId);

		IEnumerable<Certification> GetELDCertificationHistory(Guid eldId);

		IEnumerable<ResourceFile> GetELDFileHistory(Guid eldId, ResourceType[] fileTypes);

		void UpsertELD(Device eld, Guid userId);

		void SetELDRegistrationId(Guid eldId, string eldRegistrationId);

		void SetELDStatus(Guid eldId, Guid approverId, RegistrationStatus status, string comment);

		void AddELDCertificate(Guid eldId, Guid userId, string fileName, string description, string thumbprint,
			DateTime expiration, byte[] cert);

		void DeactivateELDCertificate(Guid certificateId, Guid userId);

        IEnumerable<Certificate> GetCertificates(Guid eldId);

		IEnumerable<Certificate> GetInactiveCertificates(Guid eldId);

		ResourceFile GetResourceFile(Guid resourceId);

		byte[] GetResourceFileContents(Guid resourceId);

		/// <summary>
		/// Takes the resource type as an int, while ResourceType runs from Manual = 1 to
		/// Certificate = 7, so a cast of that enum fits here.
		/// </summary>
		void InsertResource(int resourceTypeId, string filename, Guid createdBy, byte[] contents);

		IEnumerable<StatusChange> GetApprovalHistoryForObject(ApprovalType type, Guid id);

		IEnumerable<StatusChange> GetApprovalHistoryForUser(ApprovalType type, Guid id);

		/// <summary>
		/// type is nullable here, unlike in the ForObject and ForUser methods.
		/// </summary>
		IEnumerable<StatusChange> GetApprovalHistory(ApprovalType? type);

		Dictionary<string, int> GetPendingCounts();

		bool UserHasTestUploads(Guid userId);

		bool ProviderHasTestUploads(Guid providerId);

		bool DeviceHasTestUploads(Guid deviceId);

        Guid GetResourceVendorId(Guid resourceId);

        bool IsVendorResourcePublic(Guid resourceId);
    }
}
