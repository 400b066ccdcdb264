using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace evbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_About : ContentPage
    {
        /// <summary>
        /// The label stack is built here once per page instance and stays for the page's lifetime,
        /// while the entry animation in OnAppearing replays every time the page is shown.
        /// InitializeComponent has to come before CreateAboutStack, because LabelsStack,
        /// ContentStack and zenraToImage are only assigned by it; in the other order, the first
        /// Children.Add would dereference a null field.
        /// </summary>
        public Page_About()
        {
            // Create the XAML components defined on the page
            InitializeComponent();

            // Create the 'About' stack
            CreateAboutStack();
        }

        private void CreateAboutStack()
        {
            // Only used to prefix the build string on the first label, so that label reads as the
            // title, a comma, then the build number.
            String AppTitle = "NWC Remote";

            // Add Info Labels
            // Title and version
            LabelsStack.Children.Add(CreateLabel(AppTitle + ", Build 1.2.11.41", LayoutOptions.StartAndExpand, 16, FontAttributes.Bold, 0, 0, 0));

            LabelsStack.Children.Add(CreateLabel("© 2020 Northwind Controls Co. All Rights Reserved.", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold, 0, 0, 0));

            // Add logo image
            zenraToImage.Source = "logo.png";

            // The cast requires Application.Current to be this program's App type; an explicit
            // cast of any other Application object throws InvalidCastException. The logo is
            // assigned just before this branch, so both variants show the same image. Exactly one
            // of the two methods runs, so the page never shows both license texts.
            if (((App)Application.Current).IsZenraTo)
                CreateZenraToVersion();
            else
                CreateILuminVersion();
        }

        /// <summary>
        /// Appends the license text used when IsZenraTo is true: three plain header labels, then
        /// numbered articles 1.0 to 5.0. Compared with CreateILuminVersion, it has an extra
        /// paragraph under 2.3, a longer 4.2 disclaimer, three paragraphs under 5.2, two extra
        /// paragraphs after 5.8, an Indemnity clause numbered 5.11 with a follow-on paragraph, and
        /// a different governing-law clause.
        /// </summary>
        private void CreateZenraToVersion()
        {
            LabelsStack.Children.Add(CreateLabel("Northwind Controls Co.", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            LabelsStack.Children.Add(CreateLabel("END-USER LICENSE AGREEMENT", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            // The introductory paragraph is a single plain 16 point Label made by CreateLabel
            // rather than a span-based clause, so it shows slightly larger than the 15 point
            // clause text that follows it.
            LabelsStack.Children.Add(CreateLabel("IMPORTANT, READ CAREFULLY.  THIS END USER LICENSE AGREEMENT (THE \"AGREEMENT\") IS A BINDING CONTRACT BETWEEN YOU, THE END-USER (THE \"LICENSEE\") AND NORTHWIND CONTROLS CO. OR ONE OF ITS AFFILIATES (\"Northwind Controls Co.\" OR \"LICENSOR\").  BY DOWNLOADING, INSTALLING OR USING THIS SOFTWARE PRODUCT, YOU, THE LICENSEE, ARE AGREEING TO BE BOUND BY THE TERMS, CONDITIONS, AND LIMITATIONS OF THIS AGREEMENT.  READ THE TERMS AND CONDITIONS OF THIS AGREEMENT CAREFULLY BEFORE DOWLOADING, INSTALLING OR USING THE SOFTWARE. IF YOU DO NOT AGREE TO THE TERMS OF THIS AGREEMENT, PROMPTLY RETURN THE UNUSED SOFTWARE PRODUCT TO Northwind Controls Co.", LayoutOptions.StartAndExpand, 16, FontAttributes.None));
            

            // Each AddSection call appends a bold article heading. The AddSubSection calls after
            // it belong to that article only through their position in the stack; nothing in code
            // groups them.
            AddSection("1.0 Definitions.");
            // Clause numbers are part of the literal header strings and nothing computes or checks
            // them. Inserting a clause therefore means renumbering the text of every later clause
            // by hand.
            AddSubSection("1.1 Documentation.", "\"Documentation\" means the user guides and manuals for the installation and use of the Software, whether made available over the internet, provided in CD-ROM, hard copy, or other form.");
            AddSubSection("1.2 Software.", "\"Software\" means the computer software programs for which Licensee is granted a license hereunder, the Documentation therefor and, to the extent available, Updates thereto.  All computer programs are licensed hereunder in object code (machine-readable) form only except that certain software programs may include limited portions in source code (human-readable) form.");
            AddSubSection("1.3 Update.", "\"Update\" means: (a) supplemental programs, if and when developed and distributed by Northwind Controls Co., that may contain bug fixes or alternate program functions for the Software; and (b) a subsequent release of the Software, if and when developed by Northwind Controls Co..  An Update does not include any release, new version, option, or future product, which Northwind Controls Co. licenses separately.");

            AddSection("2.0 Software Licence.");
            AddSubSection("2.1 Ownership.", "Northwind Controls Co. or its third party licensors retains all title, copyright and other proprietary rights in, and ownership of, the Software regardless of the media upon which the original or any copy may be recorded or fixed.");
            AddSubSection("2.2 License Grant.", "Northwind Controls Co. grants to Licensee a limited, revocable, non - exclusive, non - assignable license to use the Software in conjunction with the operation of Northwind Controls Co. products to which the Software pertains or other products as described by Northwind Controls Co. in the Documentation.Licensee does not acquire any rights, express or implied, other than those expressly granted in this Agreement.");
            AddSubSection("2.3 Restrictions and Requirements.", "Licensee will not, nor will it permit others to, modify, adapt, translate, reverse engineer, decompile, or disassemble the Software or any component thereof(including the Documentation), or create derivative works based on the Software(including the Documentation), except to the extent such foregoing restriction is prohibited by applicable law.Licensee will not use the Software except in conjunction with the operation of Northwind Controls Co. products to which the Software pertains or other products as described by Northwind Controls Co. in the Documentation.Copyright laws and international treaties protect the Software, including the Documentation.Unauthorized copying of the Software, the Documentation or any part thereof, is expressly prohibited.Subject to these restrictions, Licensee may make one(1) copy of the Software solely for backup or archival purposes, and may make one(1) copy of the Documentation for use by Licensee in connection with its authorized use of the Software.Licensee will number and account for all such copies.All titles, trademarks, and copyright and restricted rights notices included in the Software and Documentation will not be removed and must be reproduced in any copies.For avoidance of doubt, Seller does not grant Buyer a license to any of Seller’s brands, logos, designs, trade dress, service marks, trademarks, domain names or trade names, in whole or in part.");
            // A continuation has no header and becomes its own Label. This paragraph appears as a
            // separate block directly under clause 2.3 and reads as part of it only because of
            // where it is appended.
            AddSubSectionContinuation("Licensee agrees to install all corrections of substantial defects, security patches, minor bug fixes and updates, including any enhancements, for the Software in accordance with the instructions and as directed by Northwind Controls Co..");


            AddSubSection("2.4 Transfer and Assignment Restrictions.", "Licensee will not sell, assign, lease, sublicense, encumber, or otherwise transfer its interest in this Agreement or in the Software, or the Documentation in whole or in part, or allow any other person(except Licensee's bona fide employees and contractors) or entity, including any parent or subsidiary of Licensee or other subsidiary of Licensee's parent, to use the Software without the prior written consent of Northwind Controls Co..Licensee may transfer the Software directly to a third party only in connection with the sale of the Northwind Controls Co. product in which it is installed, and only after the transferee has agreed in writing to be bound by the terms herein.In the event of such a sale, Licensee may not keep any copies of the Software or any portion thereof.");
            // Each variant method holds its own copy of every clause, even where the text matches
            // word for word, as 2.5, 3.1 and 3.2 do. A wording change meant for both texts must be
            // made in both methods.
            AddSubSection("2.5 Verification.", "At Northwind Controls Co.'s written request, not more frequently than annually, Licensee will furnish Northwind Controls Co. with a signed certification verifying that the Software is being used in accordance with the provisions of this Agreement.  Northwind Controls Co. may audit Licensee's use of the Software.  Any such audit will be conducted during regular business hours at Licensee's facilities and will not unreasonably interfere with Licensee's business activities.");
            AddSection("3.0 Termination.");
            AddSubSection("3.1 Termination.", "This Agreement and the license granted hereunder automatically terminates if Licensee breaches any provision of this Agreement.  Northwind Controls Co. may terminate this license at any time with or without cause.");
            // The body cites Article 1.0 and Sections 2.1 to 2.5 by number. Because those numbers
            // are literal strings in the AddSection and AddSubSection calls, renumbering any of
            // them leaves this cross-reference unchanged unless it is edited too.
            AddSubSection("3.2 Effect of Termination.", "Immediately upon termination of this Agreement or the license granted hereunder, Licensee will cease using the Software, will delete the Software from its computers and will either return to Northwind Controls Co. or destroy the Software, Documentation, packaging and all copies thereof.  If Licensee elects to destroy the Software, then Licensee will certify in writing to Northwind Controls Co. the destruction of the Software upon the request of Northwind Controls Co..  Termination of this Agreement and return or destruction of the Software will not limit either party from pursuing other remedies available to it, including injunctive relief.  The parties' rights and obligations under the following sections of this Agreement will survive termination of this Agreement:  Article 1.0, Section 2.1, Section 2.3, Section 2.4, Section 2.5, Article 3.0, Article 4.0 and Article 5.0.");

            AddSection("4.0 Infringement and Warranties.");
            // In this variant, clause 4.1 has no continuation paragraph; CreateILuminVersion
            // follows the same clause with one.
            AddSubSection("4.1 Infringement.", "If Licensee learns of a threat, demand, allegation, or indication that the Software infringes or misappropriates any third party intellectual property rights (including but not limited to any patent, copyright, trademark, trade dress, or trade secret) (\"Intellectual Property Claim\"), Licensee will notify Northwind Controls Co. promptly of such claim.  Northwind Controls Co. may, in its sole discretion, elect to assume sole control of the defense and settlement of said Intellectual Property Claim and Licensee will provide reasonable information and assistance to Northwind Controls Co. for the defense of such claim.");

            // This 4.2 is the long form, with two more sentences than the single-sentence 4.2 in
            // the other variant. The third paragraph of 5.2 below refers to it by number.
            AddSubSection("4.2 Disclaimer of Warranties.", "THE SOFTWARE IS PROVIDED “AS IS” WITHOUT WARRANTY OF ANY KIND, EITHER EXPRESS OR IMPLIED, INCLUDING WITHOUT LIMITATION ANY IMPLIED WARRANTIES OF CONDITION, UNINTERRUPTED USE, MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, QUIET ENJOYMENT, OR NON-INFRINGEMENT.  Northwind Controls Co. DOES NOT WARRANT THAT THE SOFTWARE WILL BE UNINTERRUPTED, ERROR-FREE OR SECURE FROM UNAUTHORIZED ACCESS.  THE LICENSEE EXPRESSLY ACKNOWLEDGES THAT TO THE EXTENT PERMITTED BY APPLICABLE LAW, THE INSTALLATION AND USE OF THE SOFTWARE IS AT LICENSEE’S SOLE RISK.");
            
            
            // In this variant, Article 5.0 holds fourteen clauses, 5.1 to 5.14, with the notice
            // address lines placed between 5.3 and 5.4.
            AddSection("5.0 General Provisions.");
            AddSubSection("5.1 Update Policy.", "Northwind Controls Co. may from time to time, but has no obligation to, create Updates of the Software or components thereof.");

            // Clause 5.2 is spread over three labels: this headed clause and the two continuations
            // below, each a separate Label in call order.
            AddSubSection("5.2 Limitation on Liability.", "NOTWITHSTANDING ANY PROVISION OF THIS AGREEMENT TO THE CONTRARY, LICENSEE EXPRESSLY UNDERSTANDS AND AGREES THAT Northwind Controls Co., ITS AFFILIATES, AND ITS LICENSORS, WILL NOT BE LIABLE FOR: (A) ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL CONSEQUENTIAL OR EXEMPLARY DAMAGES WHICH MAY BE INCURRED BY LICENSEE OR ANY THIRD PARTY, HOWEVER CAUSED AND UNDER ANY THEORY OF LIABILITY. THIS WILL INCLUDE, BUT NOT BE LIMITED TO, ANY LOSS OF PROFIT (WHETHER INCURRED DIRECTLY OR INDIRECTLY), ANY LOSS OF GOODWILL OR BUSINESS REPUTATION, ANY LOSS OF DATA SUFFERED, COST OF PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES, OR OTHER INTANGIBLE LOSS; (B) ANY LOSS OR DAMAGE WHICH MAY BE INCURRED BY LICENSEE OR ANY THIRD PARTY. THESE LIMITATIONS ON Northwind Controls Co.’S LIABILITY WILL APPLY WHETHER OR NOT Northwind Controls Co. HAS BEEN ADVISED OF OR SHOULD HAVE BEEN AWARE OF THE POSSIBILITY OF ANY SUCH LOSSES ARISING.");

            AddSubSectionContinuation("TO THE EXTENT PERMITTED BY LAW, THE TOTAL LIABILITY OF Northwind Controls Co., ITS AFFILIATES, AND ITS LICENSORS, FOR ANY CLAIMS UNDER THESE TERMS, INCLUDING FOR ANY IMPLIED WARRANTIES, IS LIMITED TO THE AMOUNT PAID FOR THE SOFTWARE");

            // This paragraph cites Sections 5.2 and 4.2 by number, which ties it to the literal
            // header strings passed to AddSubSection above.
            AddSubSectionContinuation("THIS SECTION 5.2 STATES Northwind Controls Co.'S ENTIRE LIABILITY AND LICENSEE'S SOLE AND EXCLUSIVE REMEDY UNDER THIS AGREEMENT, AND IS SUBJECT TO ALL LIMITATIONS STATED IN SECTION 4.2");

            // The clause ends with a colon because the address lines appended right after it
            // complete it. Moving those AddAddressLine calls elsewhere would leave the clause
            // pointing at nothing.
            AddSubSection("5.3 Notices", "All notices required to be sent hereunder will be in writing and will be deemed to have been given when mailed by first class mail to the address shown below:");

            // Each address line is its own italic Label with a left indent, so the block stands
            // apart from the clause text above and below it.
            AddAddressLine("LICENSE NOTICES");
            AddAddressLine("Northwind Controls Co. LEGAL DEPARTMENT");
            AddAddressLine("Northwind Controls Co. Center");
            AddAddressLine("100 Example Blvd.");
            AddAddressLine("Exampleville, EX 00000-0000");
            AddAddressLine("(555) 555-0100");

            AddSubSection("5.4 Severability.", "If any provision of this Agreement is held to be invalid or unenforceable, the remaining provisions of this Agreement will remain in full force.");

            AddSubSection("5.5 Waiver.", "The waiver by either party of any default or breach of this Agreement will not constitute a waiver of any other or subsequent default or breach. Failure to enforce or delay in enforcing any provision of this Agreement will not constitute a waiver of any rights under any provisions of this Agreement.");

            AddSubSection("5.6 Entire Agreement.", "This Agreement constitutes the complete agreement between the parties and supersedes all prior or contemporaneous agreements or representations, written or oral, concerning the subject matter of this Agreement.  This Agreement may not be modified or amended except in a writing specifically referencing this Agreement and signed by a duly authorized representative of each party.  No other act, document, usage or custom will be deemed to amend or modify this Agreement. Certain components of the Software may also be subject to an a paper or electronic license agreement, the terms of which will be supplemental hereto to the extent not inconsistent herewith.  If a copy of this Agreement in a language other than English is included with the Software or Documentation, it is included for convenience and the English language version of this Agreement will control.");

            AddSubSection("5.7 Heirs, Successors, and Assigns", "Each and all of the covenants, terms, provisions and agreements herein contained will be binding upon and inure to the benefit of the parties hereto and, to the extent expressly permitted by this Agreement, their respective heirs, legal representatives, successors and assigns.");

            AddSubSection("5.8 Export Restrictions.", "Licensee agrees to comply fully with all relevant export laws and regulations of the United States and all other countries in the world (the \"Export Laws\") to assure that neither the Software nor any direct product thereof are (I) exported, directly or indirectly, in violation of Export Laws; or (ii) are intended to be used for any purposes prohibited by the Export Laws.  Without limiting the foregoing, Licensee will not export or re-export the Software:  (i) to any country to which the U.S. and/or the Eurpean Union has embargoed or restricted the export of goods or services (see http://www.treasury.gov/resource-center/sanctions/Programs/Pages/Programs.aspx), or to any national of any such country, wherever located, who intends to transmit or transport the Software back to such country; (ii) to any end user who Licensee knows or has reason to know will utilize the Software in the design, development or production of nuclear, chemical or biological weapons; or (iii) to any end-user who has been prohibited from participating in U.S. and/or European Union export transactions by any federal agency of the U.S. government and/or any European Union country government.");

            // Two continuation paragraphs follow 5.8 here, so this clause spans three labels in
            // this variant, against one in CreateILuminVersion.
            AddSubSectionContinuation("Licensee agrees to comply fully with all applicable anti-corruption laws and regulations, including (but not limited to) those in the jurisdiction in which the Licensee is registered, the U.S. Foreign Corrupt Practices Act and the U.K. Bribery Act. The Licensee agrees to comply with Northwind Controls Co.'s Worldwide Anti-Corruption Policy and Worldwide Gift & Entertainment Policy, copies of which are available on request.");

            // This paragraph names clause 5.8 by number, so it has to stay under that clause if
            // clauses are reordered.
            AddSubSectionContinuation("The Licensee acknowledges that the failure to comply with all applicable laws and/or Northwind Controls Co.’s policies as contemplated in this clause will be deemed a material breach of this Agreement, and shall entitle Northwind Controls Co. to terminate this Agreement (in addition to any other remedies it may have).  The Licensee agrees to indemnify, defend and hold Northwind Controls Co. harmless from any breach of the Licensee’s obligation under this clause 5.8.");



            AddSubSection("5.9 U.S. Government Restricted Rights.", "The Software is a \"commercial item\" as that term is defined at 48 C.F.R. § 2.101, consisting of \"commercial computer software\" and \"commercial computer software documentation\", as such terms are used in 48 C.F.R. § 12.212, and is provided to the U.S. Government only as a commercial end item. Consistent with 48 C.F.R. § 12.212 and 48 C.F.R. §§ 227.7202-1 through 227.7202-4, all U.S. Government End Users acquire the Software with only those rights set forth herein. Contractor / manufacturer is Northwind Controls Co. 1 Example Court, Sample Close, Exampleton, Exampleshire, EX1 1AA, United Kingdom.");

            AddSubSection("5.10 Third Party Intellectual Property Rights.", "The Software may contain components (including open source software components) that are owned by third parties (\"Third Party Licensors\") and are provided with, incorporated into, or embedded in, the Software pursuant to license arrangements between Northwind Controls Co. and such third parties.  Third Party Licensor components in the Software are not licensed or warranted under the terms of this document, but are instead subject to the Third Party Licensors’ license agreements.  Licensee will not modify, delete, or obfuscate any copyright or other proprietary rights notices of Third Party Licensors contained in the Software.");

            // In this variant, 5.11 is Indemnity, with one continuation paragraph.
            // CreateILuminVersion uses the number 5.11 for an Open Source Software clause instead.
            AddSubSection("5.11 Indemnity.", "Licensee shall defend, indemnify and hold Northwind Controls Co. and its officers, directors, employees, and agents harmless from and against all losses, damages, liabilities, claims, actions, and associated costs and expenses (including reasonable attorneys’ fees and expenses) by reason of injury or death to any person or damage to any tangible or intangible property arising or resulting from the negligence or willful misconduct of the Licensee, its employees, contractors, or agents, in connection with Licensee’s use of Software and Documentation.");

            AddSubSectionContinuation("Licensee shall be responsible for any breach of this Agreement by its officers, directors, employees, contractors, or agents. Licensee shall defend, indemnify, and hold Northwind Controls Co. and its officers, directors, employees, and agents harmless from and against any and all losses, damages, liabilities, claims, actions, and associated costs and expenses (including reasonable attorneys’ fees and expenses) arising out of or in connection with any breach of this Agreement.");

            // The last sentence of the body cites Section 5.12 by number, so renumbering this
            // clause means changing both the header string and the body string.
            AddSubSection("5.12 Confidentiality.", "Licensee acknowledges that confidential aspects of the Software(including any proprietary source code) are a trade secret of Northwind Controls Co., the disclosure of which would cause substantial harm to Northwind Controls Co. that could not be remedied by the payment of damages alone.Accordingly, Northwind Controls Co. will be entitled to preliminary and permanent injunctive and other equitable relief for any breach of this Section 5.12.");

            AddSubSection("5.13 Note on JAVA Support.", "The Software may contain support for programs written in JAVA.JAVA technology is not fault tolerant and is not designed, manufactured, or intended for use or resale as online control equipment in hazardous environments requiring fail - safe performance, such as in the operation of nuclear facilities, aircraft navigation or communications systems, air traffic control, direct life support machines, or weapons systems, in which the failure of JAVA technology could lead directly to death, personal injury, or severe physical or environmental damage.Northwind Controls Co. DISCLAIMS ALL DAMAGES INCLUDING DIRECT, INDIRECT AND CONSEQUENTIAL DAMAGES RELATING TO THE FAILURE OF ANY SOFTWARE INCLUDING JAVA PROGRAMS AND / OR JAVA TECHNOLOGY.");



            // This is the last label this variant appends; nothing else is added to LabelsStack
            // after it.
            AddSubSection("5.14 Governing Law.", "This Agreement will be interpreted and enforced in accordance with the laws of the United Kingdom, without regard to choice of law principles.Licensee consents to the exclusive jurisdiction and venue of the courts in England for any action to enforce or construe the terms of this Agreement.");
        }

        /// <summary>
        /// Appends the license text used when IsZenraTo is false, with the same three header labels
        /// and the same article layout as CreateZenraToVersion. Its clauses differ in places: 2.2
        /// and 2.3 are reworded, 4.1 gains a continuation paragraph, 5.2 spans two labels instead
        /// of three, nothing follows 5.8, 5.11 is an Open Source Software clause, and 5.14 names a
        /// different governing law.
        /// </summary>
        private void CreateILuminVersion()
        {
            // These are the same header calls as in the other variant; of the three, only the
            // intro paragraph's text differs, and then only in letter case.
            LabelsStack.Children.Add(CreateLabel("Northwind Controls Co.", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            LabelsStack.Children.Add(CreateLabel("END-USER LICENSE AGREEMENT", LayoutOptions.StartAndExpand, 24, FontAttributes.Bold));
            LabelsStack.Children.Add(CreateLabel("IMPORTANT, READ CAREFULLY.  THIS END USER LICENSE AGREEMENT (THE \"AGREEMENT\") IS A BINDING CONTRACT BETWEEN YOU, THE END-USER (THE \"LICENSEE\") AND Northwind Controls Co. OR ONE OF ITS AFFILIATES (\"Northwind Controls Co.\" OR \"LICENSOR\").  BY DOWNLOADING, INSTALLING OR USING THIS SOFTWARE PRODUCT, YOU, THE LICENSEE, ARE AGREEING TO BE BOUND BY THE TERMS, CONDITIONS, AND LIMITATIONS OF THIS AGREEMENT.  READ THE TERMS AND CONDITIONS OF THIS AGREEMENT CAREFULLY BEFORE DOWLOADING, INSTALLING OR USING THE SOFTWARE. IF YOU DO NOT AGREE TO THE TERMS OF THIS AGREEMENT, PROMPTLY RETURN THE UNUSED SOFTWARE PRODUCT TO Northwind Controls Co.", LayoutOptions.StartAndExpand, 16, FontAttributes.None));

            AddSection("1.0 Definitions.");
            AddSubSection("1.1 Documentation.", "\"Documentation\" means the user guides and manuals for the installation and use of the Software, whether made available over the internet, provided in CD-ROM, hard copy, or other form.");
            AddSubSection("1.2 Software.", "\"Software\" means the computer software programs for which Licensee is granted a license hereunder, the Documentation therefor and, to the extent available, Updates thereto.  All computer programs are licensed hereunder in object code (machine-readable) form only except that certain software programs may include limited portions in source code (human-readable) form.");
            AddSubSection("1.3 Update.", "\"Update\" means: (a) supplemental programs, if and when developed and distributed by Northwind Controls Co., that may contain bug fixes or alternate program functions for the Software; and (b) a subsequent release of the Software, if and when developed by Northwind Controls Co..  An Update does not include any release, new version, option, or future product, which Northwind Controls Co. licenses separately.");

            AddSection("2.0 Software Licence.");
            AddSubSection("2.1 Ownership.", "Northwind Controls Co. or its third party licensors retains all title, copyright and other proprietary rights in, and ownership of, the Software regardless of the media upon which the original or any copy may be recorded or fixed.");
            // This 2.2 puts its two sentences in the reverse order of the other variant's 2.2.
            AddSubSection("2.2 License Grant.", "Licensee does not acquire any rights, express or implied, other than those expressly granted in this Agreement.  Northwind Controls Co. grants to Licensee a limited, revocable, non-exclusive, non-assignable license to use the Software in conjunction with the operation of Northwind Controls Co. products to which the Software pertains or other products as described by Northwind Controls Co. in the Documentation.");
            // All of 2.3 is one AddSubSection call with no continuation, so it renders as a single
            // long Label, whereas the other variant splits its 2.3 over two labels.
            AddSubSection("2.3 Restrictions", "Licensee will not, nor will it permit others to, modify, adapt, decrypt, extract, enhance, translate, reverse engineer, decompile, or disassemble the Software or any component thereof (including the Documentation), or create derivative works based on the Software (including the Documentation), or otherwise attempt to create any source code which is derived from any of the Licensed Software, or otherwise reduce this software to a human perceivable form, except to the extent such foregoing restriction is prohibited by applicable law or applicable open source license to, and only to, any open source software component that is incorporated into the Software (if any).  Licensee shall not alter the Software in any way. Licensee will not use the Software except in conjunction with the operation of Northwind Controls Co. products to which the Software pertains or other products as described by Northwind Controls Co. in the Documentation.  Copyright laws and international treaties protect the Software, including the Documentation.  Unauthorized copying of the Software, the Documentation or any part thereof, is expressly prohibited.  Licensee shall not distribute, or otherwise provide to any third party any registration code algorithms, registration codes, encryption keys, or the like used by or in connection with this Software without the prior written permission of Northwind Controls Co., nor shall Licensee attempt to create any registration codes, passwords, or the like to allow unauthorized activation of the Licensed Software nor assist others in doing so. Licensee shall not use any registration code algorithms, registration codes, encryption keys, or the like that have not been purchased from Northwind Controls Co. or an authorized representative of Northwind Controls Co.. This software is licensed for storage and use in one device only. Licensee shall not install this software package on multiple devices or in multiple locations without purchasing a separate license from Northwind Controls Co. or a third party authorized by Northwind Controls Co.. Subject to these restrictions, Licensee may make one (1) copy of the Software solely for backup or archival purposes, and may make one (1) copy of the Documentation for use by Licensee in connection with its authorized use of the Software.  Licensee will number and account for all such copies. All titles, trademarks, and copyright and restricted rights notices included in the Software and Documentation will not be removed and must be reproduced in any copies.  For avoidance of doubt, Seller does not grant Buyer a license to any of Seller’s brands, logos, designs, trade dress, service marks, trademarks, domain names or trade names, in whole or in part.");

            AddSubSection("2.4 Transfer and Assignment Restrictions.", "Licensee will not sell, resell, assign, lease, sublicense, encumber, or otherwise transfer its interest in this Agreement or in the Software, or the Documentation in whole or in part, or allow any other person or entity, including any parent or subsidiary of Licensee or other subsidiary of Licensee's parent, to copy, distribute, or otherwise transfer the Software without the prior written consent of Northwind Controls Co..  Licensee may transfer the Software directly to a third party only in connection with the sale of the Northwind Controls Co. product in which it is installed or the sale of other products in which it may be permitted to be installed as described by Northwind Controls Co. in the Documentation.  In the event of such a sale, Licensee may not keep any copies of the Software or any portion thereof, and will require the third party to agree to all the terms herein.");

            AddSubSection("2.5 Verification.", "At Northwind Controls Co.'s written request, not more frequently than annually, Licensee will furnish Northwind Controls Co. with a signed certification verifying that the Software is being used in accordance with the provisions of this Agreement.  Northwind Controls Co. may audit Licensee's use of the Software.  Any such audit will be conducted during regular business hours at Licensee's facilities and will not unreasonably interfere with Licensee's business activities.");

            AddSection("3.0 Termination.");
            AddSubSection("3.1 Termination.", "This Agreement and the license granted hereunder automatically terminates if Licensee breaches any provision of this Agreement.  Northwind Controls Co. may terminate this license at any time with or without cause.");
            AddSubSection("3.2 Effect of Termination.", "Immediately upon termination of this Agreement or the license granted hereunder, Licensee will cease using the Software, will delete the Software from its computers and will either return to Northwind Controls Co. or destroy the Software, Documentation, packaging and all copies thereof.  If Licensee elects to destroy the Software, then Licensee will certify in writing to Northwind Controls Co. the destruction of the Software upon the request of Northwind Controls Co..  Termination of this Agreement and return or destruction of the Software will not limit either party from pursuing other remedies available to it, including injunctive relief.  The parties' rights and obligations under the following sections of this Agreement will survive termination of this Agreement:  Article 1.0, Section 2.1, Section 2.3, Section 2.4, Section 2.5, Article 3.0, Article 4.0 and Article 5.0.");

            AddSection("4.0 Infringement and Warranties.");
            AddSubSection("4.1 Infringement.", "If Licensee learns of a threat, demand, allegation, or indication that the Software infringes or misappropriates any third party intellectual property rights (including but not limited to any patent, copyright, trademark, trade dress, or trade secret) (\"Intellectual Property Claim\"), Licensee will notify Northwind Controls Co. promptly of such claim.  Northwind Controls Co. may, in its sole discretion, elect to assume sole control of the defense and settlement of said Intellectual Property Claim and Licensee will provide reasonable information and assistance to Northwind Controls Co. for the defense of such claim.");
            
            // This continuation cites Sections 4.1 and 4.2 by number, so it must stay directly
            // after the 4.1 call to read correctly.
            AddSubSectionContinuation("This Section 4.1 states Northwind Controls Co.'s entire liability and Licensee's sole and exclusive remedy for infringement of intellectual property rights, and is subject to all limitations stated in Section 4.2.");
            // This is the short, single-sentence form of 4.2; CreateZenraToVersion appends a
            // longer one under the same number.
            AddSubSection("4.2 Disclaimer of Warranties.", "THE SOFTWARE IS PROVIDED “AS IS” WITHOUT WARRANTY OF ANY KIND, EITHER EXPRESS OR IMPLIED, INCLUDING WITHOUT LIMITATION ANY IMPLIED WARRANTIES OF CONDITION, UNINTERRUPTED USE, MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, OR NON-INFRINGEMENT.");

            
            AddSection("5.0 General Provisions.");
            AddSubSection("5.1 Update Policy.", "Northwind Controls Co. may from time to time, but has no obligation to, create Updates of the Software or components thereof.");

            // This 5.2 covers loss incurred by the Licensee only, while the other variant's 5.2
            // also names third parties. With the continuation below, it makes two labels in all.
            AddSubSection("5.2 Limitation on Liability.", "NOTWITHSTANDING ANY PROVISION OF THIS AGREEMENT TO THE CONTRARY, LICENSEE EXPRESSLY UNDERSTANDS AND AGREES THAT Northwind Controls Co., ITS AFFILIATES, AND ITS LICENSORS, WILL NOT BE LIABLE FOR: (A) ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL CONSEQUENTIAL OR EXEMPLARY DAMAGES WHICH MAY BE INCURRED BY LICENSEE, HOWEVER CAUSED AND UNDER ANY THEORY OF LIABILITY. THIS WILL INCLUDE, BUT NOT BE LIMITED TO, ANY LOSS OF PROFIT (WHETHER INCURRED DIRECTLY OR INDIRECTLY), ANY LOSS OF GOODWILL OR BUSINESS REPUTATION, ANY LOSS OF DATA SUFFERED, COST OF PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES, OR OTHER INTANGIBLE LOSS; (B) ANY LOSS OR DAMAGE WHICH MAY BE INCURRED BY LICENSEE. THESE LIMITATIONS ON Northwind Controls Co.’S LIABILITY WILL APPLY WHETHER OR NOT Northwind Controls Co. HAS BEEN ADVISED OF OR SHOULD HAVE BEEN AWARE OF THE POSSIBILITY OF ANY SUCH LOSSES ARISING.");

            AddSubSectionContinuation("TO THE EXTENT PERMITTED BY LAW, THE TOTAL LIABILITY OF Northwind Controls Co., ITS AFFILIATES, AND ITS LICENSORS, FOR ANY CLAIMS UNDER THESE TERMS, INCLUDING FOR ANY IMPLIED WARRANTIES, IS LIMITED TO THE AMOUNT PAID FOR THE SOFTWARE.");

            AddSubSection("5.3 Notices", "All notices required to be sent hereunder will be in writing and will be deemed to have been given when mailed by first class mail to the address shown below:");

            // These are the same six address lines as in the other variant, appended by identical
            // calls, so a change to the notice address has to be made in both methods.
            AddAddressLine("LICENSE NOTICES");
            AddAddressLine("Northwind Controls Co. LEGAL DEPARTMENT");
            AddAddressLine("Northwind Controls Co. Center");
            AddAddressLine("100 Example Blvd.");
            AddAddressLine("Exampleville, EX 00000-0000");
            AddAddressLine("(555) 555-0100");

            AddSubSection("5.4 Severability.", "If any provision of this Agreement is held to be invalid or unenforceable, the remaining provisions of this Agreement will remain in full force.");

            // Clause 5.5 has one sentence here and two in the other variant.
            AddSubSection("5.5 Waiver.", "The waiver by either party of any default or breach of this Agreement will not constitute a waiver of any other or subsequent default or breach.");

            AddSubSection("5.6 Entire Agreement.", "This Agreement constitutes the complete agreement between the parties and supersedes all prior or contemporaneous agreements or representations, written or oral, concerning the subject matter of this Agreement.  This Agreement may not be modified or amended except in a writing specifically referencing this Agreement and signed by a duly authorized representative of each party.  No other act, document, usage or custom will be deemed to amend or modify this Agreement. Certain components of the Software may also be subject to a paper or electronic license agreement, the terms of which will be supplemental hereto to the extent not inconsistent herewith.  If a copy of this Agreement in a language other than English is included with the Software or Documentation, it is included for convenience and the English language version of this Agreement will control.");

            AddSubSection("5.7 Heirs, Successors, and Assigns", "Each and all of the covenants, terms, provisions and agreements herein contained will be binding upon and inure to the benefit of the parties hereto and, to the extent expressly permitted by this Agreement, their respective heirs, legal representatives, successors and assigns.");

            // No continuation follows 5.8 in this variant, so the next label appended is clause
            // 5.9.
            AddSubSection("5.8 Export Restrictions.", "Licensee agrees to comply fully with all relevant export laws and regulations of the United States and all other countries in the world (the \"Export Laws\") to assure that neither the Software nor any direct product thereof are (I) exported, directly or indirectly, in violation of Export Laws; or (ii) are intended to be used for any purposes prohibited by the Export Laws.  Without limiting the foregoing, Licensee will not export or re-export the Software:  (i) to any country to which the U.S. has embargoed or restricted the export of goods or services (see http://www.treasury.gov/resource-center/sanctions/Programs/Pages/Programs.aspx), or to any national of any such country, wherever located, who intends to transmit or transport the Software back to such country; (ii) to any end user who Licensee knows or has reason to know will utilize the Software in the design, development or production of nuclear, chemical or biological weapons; or (iii) to any end-user who has been prohibited from participating in U.S. export transactions by any federal agency of the U.S. government.");

            AddSubSection("5.9 U.S. Government Restricted Rights.", "If the Software is licensed to agencies of the U.S. Government, the Software is a \"commercial item\" as that term is defined at 48 C.F.R. § 2.101, consisting of \"commercial computer software\" and \"commercial computer software documentation\", as such terms are used in 48 C.F.R. § 12.212, and is provided to the U.S. Government only as a commercial end item. Consistent with 48 C.F.R. § 12.212 and 48 C.F.R. §§ 227.7202-1 through 227.7202-4, all U.S. Government End Users acquire the Software with only those rights set forth herein. Contractor/ manufacturer is Northwind Controls Co. , 100 Example Boulevard, Exampleville, EX 00000.");

            AddSubSection("5.10 Third Party Intellectual Property Rights.", "The Software may contain components (including open source software components) that are owned by third parties (\"Third Party Licensors\") and are provided with, incorporated into, or embedded in, the Software pursuant to license arrangements between Northwind Controls Co. and such third parties.  Third Party Licensor components in the Software are subject to the Third Party Licensors’ license agreements.  Licensee will not modify, delete, or obfuscate any copyright or other proprietary rights notices of Third Party Licensors contained in the Software.");

            // In this variant, 5.11 is the Open Source Software clause; the other variant uses
            // that number for Indemnity.
            AddSubSection("5.11 Open Source Software.", "The Software may contain certain components owned by Northwind Controls Co. that are provided with, incorporated into, or embedded in the Software that are subject to third party open source licenses (“Northwind Controls Co. Open Source Components”).  Northwind Controls Co. Open Source Components are subject to the open source licenses corresponding to the particular software component.");

            // This body again cites its own clause number, so the header and body strings have to
            // change together when renumbering.
            AddSubSection("5.12 Confidentiality.", "Licensee acknowledges that confidential aspects of the Software (including any proprietary source code) are a trade secret of Northwind Controls Co., the disclosure of which would cause substantial harm to Northwind Controls Co. that could not be remedied by the payment of damages alone and such confidential aspects of the Software shall not be disclosed to third parties without the prior written consent of Northwind Controls Co..  Accordingly, Northwind Controls Co. will be entitled to preliminary and permanent injunctive and other equitable relief for any breach of this Section 5.12.");

            AddSubSection("5.13 Non-Fault Tolerant Program Support.", "The Software may contain support for programs that are not fault tolerant (e.g., JAVA technology) and is not designed, manufactured, or intended for use or resale as online control equipment in hazardous environments requiring fail-safe performance, such as in the operation of nuclear facilities, aircraft navigation or communications systems, air traffic control, direct life support machines, or weapons systems, in which the failure of such software programs could lead directly to death, personal injury, or severe physical or environmental damage.  Northwind Controls Co. DISCLAIMS ALL DAMAGES INCLUDING DIRECT, INDIRECT AND CONSEQUENTIAL DAMAGES RELATING TO THE FAILURE OF ANY SUCH SOFTWARE PROGRAMS.");

            // This is the last label appended for this variant; LabelsStack receives nothing after
            // it.
            AddSubSection("5.14 Governing Law.", "This Agreement and any applicable exhibit(s) will be interpreted and enforced in accordance with the laws of the State of Ohio, U.S.A., without regard to choice of law principles.  Licensee consents to the exclusive jurisdiction and venue of the courts of the State of Ohio for any action to enforce of construe the terms of this Agreement.");
        }

        /// <summary>
        /// This runs each time the page appears, not only the first time, so the entry animation
        /// replays on every return to the page. When overriding the void OnAppearing, async can
        /// only be added to a void signature, so the framework does not await the animation;
        /// control returns to it at the first await. On other platforms, or with the setting off,
        /// the page shows at its normal position and scale.
        /// </summary>
        protected async override void OnAppearing()
        {
            // The base call runs before any animation starts, so the base class's own appearing
            // work is not held up by the awaits below.
            base.OnAppearing();

            // See if we perform page transisitons and if so...and if we're on Android...perform our slide-in effect
            if ((Device.RuntimePlatform == "Android") && (((App)Application.Current).Config.PageTransitions.ItemIsActive == true))
            {
                // Normal X is 0...Start with Start Y higher (negatively)
                ContentStack.TranslationY = -400;

                // Go normal scale is 1.0...100%...Start smaller
                this.Scale = 0.5;

                // Slide in and also grow the page
                await ContentStack.TranslateTo(0, 0, 300, Easing.CubicInOut);
                // Awaiting the slide before starting the scale makes them run one after the other.
                // First, the content slides from -400 to 0 over 300 ms while the page stays at
                // half size. Then the page grows from 0.5 to 1.0 over a further 300 ms, about 600
                // ms in all. TranslateTo moves only ContentStack, while Scale and ScaleTo act on
                // the whole page.
                await this.ScaleTo(1.0, 300, Easing.CubicInOut);
            }
        }

        /// <summary>
        /// Address lines use the same 15 point size as the clause text, but they are italic and
        /// have a 20 unit left margin with zero top and bottom. That makes them read as a separate
        /// block inside clause 5.3.
        /// </summary>
        private void AddAddressLine(string s)
        {
            LabelsStack.Children.Add(CreateLabel(s, LayoutOptions.StartAndExpand, 15, FontAttributes.Italic, 20, 0, 0));
        }

        /// <summary>
        /// Article headings are 16 point bold with zero margins, one point larger than the 15 point
        /// clause spans, so a heading stands out from the bold clause headers under it.
        /// </summary>
        private void AddSection(string header)
        {
            LabelsStack.Children.Add(CreateLabel(header, LayoutOptions.StartAndExpand, 16, FontAttributes.Bold, 0, 0, 0));
        }

        /// <summary>
        /// This builds a one-span FormattedString instead of setting Label.Text, matching the body
        /// span of AddSubSection in colour, size and weight. As a result, a continuation paragraph
        /// looks like the plain part of the clause before it. It adds no header and no leading
        /// space, and the Label keeps its default layout options and margin.
        /// </summary>
        private void AddSubSectionContinuation(string s)
        {
            FormattedString formattedString = new FormattedString();

            // The white colour is set on the span itself, because this Label is not made by
            // CreateLabel and so does not get that method's white TextColor.
            formattedString.Spans.Add(new Span()
            {
                Text = s,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.None
            });

           Label label = new Label() { FormattedText = formattedString };
            LabelsStack.Children.Add(label);
        }

        /// <summary>
        /// This puts a clause header and its body into one Label as two spans, so the bold header
        /// and the plain body wrap together as one paragraph instead of stacking as separate
        /// labels. For example, the header "5.4 Severability." and a body starting "If any
        /// provision" render as "5.4 Severability. If any provision...", with only the first part
        /// bold.
        /// </summary>
        private void AddSubSection(string headerText, string bodyText)
        {
            FormattedString formattedString = new FormattedString();

            formattedString.Spans.Add(new Span()
            {
                Text = headerText,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            });

            // The leading space is the only separator between header and body, since none of the
            // header strings end in a space. Without it, the period or last word of the header
            // would run straight into the body text.
            formattedString.Spans.Add(new Span()
            {
                Text = " " + bodyText,
                ForegroundColor = Color.White,
                FontSize = 15,
                FontAttributes = FontAttributes.None
            });

            // Like the continuation label, this one is created directly, so it gets no margin and
            // no explicit HorizontalOptions, unlike the labels made by CreateLabel.
            Label label = new Label() { FormattedText = formattedString };
            LabelsStack.Children.Add(label);
        }

        /// <summary>
        /// Shared factory for every single-text label on the page. Each label gets white text, the
        /// given font size and attributes, and a margin built from left, top and bottom. The
        /// optional margins default to 0, so a call with only the first four arguments, as in the
        /// variant header labels, yields no margin at all. With no access modifier, it is private
        /// to this class.
        /// </summary>
        Label CreateLabel(string text, LayoutOptions horzOptions, double fontSize, FontAttributes fontAttr, 
            double left = 0, double top = 0, double bottom = 0)
        {
            Label label = new Label();
            label.HorizontalOptions = horzOptions;
            // White is set here because every label on the page is white; the span-based helpers
            // set the same colour on their spans so both kinds of label match.
            label.TextColor = Color.White;
            label.Text = text;
            label.FontSize = fontSize;
            label.FontAttributes = fontAttr;
            // Thickness takes left, top, right and bottom in that order. The right slot is fixed
            // at 0, so the three parameters fill positions one, two and four. AddAddressLine's
            // left of 20 becomes Thickness(20, 0, 0, 0).
            label.Margin = new Thickness(left, top, 0, bottom);

            return label;
        }
    }
}
