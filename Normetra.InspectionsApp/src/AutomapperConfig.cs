namespace Normetra.InspectionsApp
{
    using AutoMapper;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.ViewModels;

    public class AutomapperConfig : Profile
    {
        public AutomapperConfig()
        {
            this.CreateMap<Inspection, InspectionViewModel>();
            this.CreateMap<InspectionViewModel, Inspection>();
            this.CreateMap<InspectionPartViewModel, Part>();
            this.CreateMap<Part, InspectionPartViewModel>();
            // A signature maps to and from its raw Content bytes instead of being mapped member by
            // member.
            this.CreateMap<SignatureViewModel, byte[]>().ConvertUsing(s => s.Content);
            this.CreateMap<byte[], SignatureViewModel>().AfterMap((bytes, signature) => signature.SetContent(bytes));
            this.CreateMap<IFileContent, Attachment>();
        }
    }
}
