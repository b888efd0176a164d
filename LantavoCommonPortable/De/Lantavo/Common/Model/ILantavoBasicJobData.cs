namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The basic data of a job that placeholders are expanded from (see <see cref="LantavoBasicJobData"/>).
    /// </summary>
    public interface ILantavoBasicJobData
    {
        long Id { get; }

        string JobOwner { get; }

        string UserSid { get; }

        string AccountingProject { get; }

        string AccountingDepartment { get; }
    }
}
