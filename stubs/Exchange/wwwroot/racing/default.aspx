<!DOCTYPE html>
<!-- Stand-in for the racing site's page that RequestBrisatoGEP loads and refreshes. -->
<html>
<head><title>Racing</title></head>
<body>
<h1>Racing</h1>
<ul id="cards"></ul>
<script>
	fetch('/iapi/ListCards', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify({ integrationPartnerId: 1 }) })
		.then(r => r.json())
		.then(a => (a.cards || []).forEach(c => {
			const li = document.createElement('li');
			li.textContent = c.Name;
			document.getElementById('cards').appendChild(li);
		}));
</script>
</body>
</html>
