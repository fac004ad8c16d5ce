// Stand-in site, on https://127.0.0.1:8443, for the eBay listing pages and the Marketplace create-item page.
// It prints on its standard output what the pages send it: the eBay draft as it changes, the published listing.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// Builds a self-signed certificate at startup and serves two HTML pages on loopback port 8443 over
// HTTPS, plus one POST route. The pages post form data to /draft, debounced 300 ms per named
// field, or to /published when Publish is clicked. The route prints every received field, and each
// file's name without its content, as "what key: value" lines on standard output, under a lock so
// that lines from concurrent requests do not interleave.
var key = RSA.Create(2048);
var cert = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 8443, l => l.UseHttps(cert)));
var app = builder.Build();

const string save = """
<script>
function save(what, pairs) {
  const form = new FormData();
  for (const [k, v] of pairs) form.append(k, v);
  fetch('/' + what, { method: 'POST', body: form });
}
</script>
""";

app.MapGet("/sl/prelist/suggest", () => Results.Content(save + """
<input class="textbox__control" id="box"> <button aria-label="Search" id="search">Search</button>
<div id="categories"></div>
<button class="textual-display btn btn--secondary prelist-radix__next-action" id="next">Continue</button>
<form id="listing" hidden>
  <label class="field__label"><input type="radio" name="condition" value="New">New</label>
  <label class="field__label"><input type="radio" name="condition" value="Used">Used</label>
  <label class="field__label"><input type="radio" name="condition" value="For parts or not working">For parts or not working</label>
  <p><input type="file" name="photo" style="display:none">
  <p><input name="title">
  <p><textarea name="description"></textarea>
  <p><input name="price.amount">
</form>
<script>
const names = ['Cameras & Photo', 'Camera Lenses & Filters', 'Mobile Phones & Accessories', 'Computers & Tablets', 'Books & Magazines', 'Toys & Hobbies', 'Sporting Goods'];
function list(text) {
  const words = text.toLowerCase().split(/[^a-z0-9]+/).filter(w => w);
  categories.innerHTML = '';
  for (const name of names)
    if (name.toLowerCase().split(/[^a-z0-9]+/).some(n => words.some(w => n.startsWith(w))))
      categories.innerHTML += `<label><input type="radio" name="categoryId" value="${name}">${name}</label><br>`;
}
search.onclick = () => { list(box.value); box.value = ''; box.oninput = () => list(box.value); };
next.onclick = () => listing.hidden = false;
document.oninput = e => {
  const t = e.target;
  if (!t.name) return;
  clearTimeout(t.timer);
  t.timer = setTimeout(() => save('draft', [[t.name, t.files ? t.files[0] : t.value]]), 300);
};
</script>
""", "text/html"));

app.MapGet("/marketplace/create/item", () => Results.Content(save + """
<title>Marketplace - Item for sale</title>
<div id="item">
  <input type="file" style="display:none">
  <p><button aria-label="Category" id="category">Category</button>
  <span id="categories" hidden><button>Vehicles</button><button>Electronics</button><button>Home & Garden</button><button>Clothing</button><button>Toys & Games</button></span>
  <p><input aria-label="Title">
  <p><textarea aria-label="Description"></textarea>
  <p><input aria-label="Price">
  <p><button aria-label="Condition" id="condition">Condition</button>
  <span id="conditions" hidden><span>New</span> <span>Used - like new</span> <span>Used - good</span> <span>Used - fair</span></span>
  <p><input aria-label="Product tags" id="tagBox"> <span id="tagList"></span>
  <p><button aria-label="Next" id="next">Next</button>
</div>
<div id="review" hidden><pre id="summary"></pre><button aria-label="Publish" id="publish">Publish</button></div>
<script>
const photos = [], tags = [];
let picked = 0;
document.querySelector('input[type=file]').oninput = e => photos.push(e.target.files[0]);
category.onclick = () => categories.hidden = false;
categories.onclick = e => { category.textContent = e.target.textContent; categories.hidden = true; };
condition.onclick = () => { conditions.hidden = false; picked = 0; };
condition.onkeydown = e => {
  const all = conditions.children;
  if (e.key == 'ArrowDown' && picked < all.length) picked++;
  for (let i = 0; i < all.length; i++) all[i].style.fontWeight = i == picked - 1 ? 'bold' : '';
  if (e.key == 'Enter' && picked) { condition.textContent = all[picked - 1].textContent; conditions.hidden = true; }
  e.preventDefault();
};
tagBox.onkeydown = e => {
  if (e.key != 'Enter' || !tagBox.value) return;
  tags.push(tagBox.value);
  tagBox.value = '';
  tagList.textContent = tags.join(', ');
};
const listing = () => [['title', document.querySelector('[aria-label=Title]').value],
  ['description', document.querySelector('[aria-label=Description]').value],
  ['price', document.querySelector('[aria-label=Price]').value],
  ['category', category.textContent], ['condition', condition.textContent], ['tags', tags.join(', ')],
  ...photos.map(p => ['photo', p])];
next.onclick = () => { item.hidden = true; review.hidden = false; summary.textContent = listing().map(([k, v]) => k + ': ' + (v.name || v)).join('\n'); };
publish.onclick = () => save('published', listing());
</script>
""", "text/html"));

app.MapPost("/{what}", async (string what, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    lock (app)
    {
        foreach (var field in form) Console.WriteLine($"{what} {field.Key}: {field.Value}");
        foreach (var file in form.Files) Console.WriteLine($"{what} {file.Name}: {file.FileName}");
    }
});

app.Start();
Console.WriteLine("Stand-in site listening on https://127.0.0.1:8443");
app.WaitForShutdown();
